// Stand-in for the host application's plug-in model: timelines, their entities, the entity factory
// and the translator that reads each plug-in's string resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.ManicTime.Shared.Xml;

namespace Oblatix.ManicTime.Plugins
{
    public abstract class TimelineEntity
    {
        public Timeline Timeline { get; set; }
    }

    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : TimelineEntity, new();
    }

    /// <summary>
    /// Activities come from the entity factory registered for the timeline's type; other entities
    /// are plain instances. Each belongs to the timeline it was created for.
    /// </summary>
    public class TimelineEntityFactory : ITimelineEntityFactory
    {
        private readonly TimelineTypeRegistry _registry;

        public TimelineEntityFactory(TimelineTypeRegistry registry)
        {
            _registry = registry;
        }

        public T Create<T>(Timeline timeline) where T : TimelineEntity, new()
        {
            Func<Activity> factory;
            var entity = typeof(T) == typeof(Activity) && _registry.TimelineEntityFactories.TryGetValue(timeline.TypeName, out factory) ? (T)(TimelineEntity)factory() : new T();
            entity.Timeline = timeline;
            return entity;
        }
    }

    public interface ITranslator
    {
        string GetString(string key);
    }

    /// <summary>
    /// Reads the string resources (resx) of the loaded assemblies; a key that none holds is
    /// answered as it is.
    /// </summary>
    public class Translator : ITranslator
    {
        public static string GetString(Type type, string key)
        {
            return Find(new[] { type.Assembly }, key);
        }

        public string GetString(string key)
        {
            return Find(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic), key);
        }

        private static string Find(IEnumerable<Assembly> assemblies, string key)
        {
            foreach (var assembly in assemblies)
            {
                foreach (var resource in assembly.GetManifestResourceNames().Where(r => r.EndsWith(".resources")))
                {
                    var value = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly).GetString(key);
                    if (value != null)
                        return value;
                }
            }
            return key;
        }
    }
}

namespace Oblatix.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> _getDefaultDisplayName;

        public TimelineType(PluginSpec spec, string name, Func<string> getDefaultDisplayName)
        {
            Spec = spec;
            Name = name;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public PluginSpec Spec { get; }
        public string Name { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName()
        {
            return _getDefaultDisplayName();
        }
    }

    public class Timeline
    {
        private readonly Func<Timeline, string> _getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            _getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public int TimelineId { get; set; }
        public string SourceTypeName { get; set; }
        public string DisplayName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public virtual string TextData { get; set; }

        public string GetDefaultDisplayName()
        {
            return _getDefaultDisplayName(this);
        }
    }

    public interface ITimelineFactory
    {
        Timeline CreateTimeline(string typeName, string genericTypeName);
    }

    /// <summary>
    /// Creates a timeline through the factory registered for its type, else for its generic type.
    /// </summary>
    public class TimelineFactory : ITimelineFactory
    {
        private readonly TimelineTypeRegistry _registry;

        public TimelineFactory(TimelineTypeRegistry registry)
        {
            _registry = registry;
        }

        public Timeline CreateTimeline(string typeName, string genericTypeName)
        {
            Func<Timeline> factory;
            return (_registry.TimelineFactories.TryGetValue(typeName, out factory) ? factory : _registry.TimelineFactories[genericTypeName])();
        }
    }

    /// <summary>
    /// Keeps a timeline's settings of type T as XML text.
    /// </summary>
    public class TextDataSerializer<T> where T : class, new()
    {
        private readonly MemoryXmlSerializer<T> _serializer = new MemoryXmlSerializer<T>();
        private T _data;

        public string TextData
        {
            get { return _serializer.Serialize(Get()); }
            set { _data = string.IsNullOrEmpty(value) ? null : _serializer.Deserialize(value); }
        }

        public T Get()
        {
            return _data ?? (_data = new T());
        }

        public void Set(Func<bool> isSame, Action set)
        {
            if (!isSame())
                set();
        }
    }
}

namespace Oblatix.ManicTime.Plugins.Activities
{
    using Oblatix.ManicTime.Plugins.GroupLists;

    public class Activity : TimelineEntity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string AdditionalData { get; set; }
        public Group Group { get; set; }
        public GroupList GroupList { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; protected set; } = true;
    }
}

namespace Oblatix.ManicTime.Plugins.Groups
{
    public class Group : TimelineEntity
    {
        public string DisplayName { get; set; }
        public int Color { get; set; }
        public string SourceId { get; set; }
    }
}

namespace Oblatix.ManicTime.Plugins.GroupLists
{
    public class GroupList : TimelineEntity
    {
        public string DisplayName { get; set; }
        public List<Group> Groups { get; } = new List<Group>();
    }
}

namespace Oblatix.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Oblatix.ManicTime.Common.Core.Activities
{
    public interface ICanSetIsActive
    {
        void SetIsActive(bool isActive);
    }
}

namespace Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup
{
    using Oblatix.ManicTime.Common.Core.Activities;

    public class GenericSingleGroupActivity : Activity, ICanSetIsActive
    {
        public void SetIsActive(bool isActive)
        {
            IsActive = isActive;
        }
    }
}

namespace Oblatix.ManicTime.Client.LoadingActivities
{
    public static class ActivityExtensions
    {
        public static Activity Init(this Activity activity, DateTime startTime, DateTime endTime, Group group, string displayName)
        {
            activity.StartTime = startTime;
            activity.EndTime = endTime;
            activity.Group = group;
            activity.DisplayName = displayName;
            return activity;
        }
    }
}

// Stand-in for the host application's registries, its object builder and service locator, and
// the plug-in interfaces that the registries keep.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Ioc;

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);

        /// <summary>
        /// T is built once, when it is first asked for.
        /// </summary>
        void RegisterInstance<T>();
    }
}

namespace Oblatix.ManicTime.Common.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }

    /// <summary>
    /// Hands back what is registered; any other class is built anew, through its widest public
    /// constructor, each parameter resolved the same way.
    /// </summary>
    public class ServiceContainer : IServiceLocator, IServiceRegistry, IObjectBuilder
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly HashSet<Type> _builtOnce = new HashSet<Type>();

        public void RegisterInstance<T>(T instance)
        {
            lock (_instances)
                _instances[typeof(T)] = instance;
        }

        public void RegisterInstance<T>()
        {
            lock (_instances)
                _builtOnce.Add(typeof(T));
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public T Build<T>()
        {
            return (T)Build(typeof(T));
        }

        private object GetInstance(Type type)
        {
            lock (_instances)
            {
                object instance;
                if (_instances.TryGetValue(type, out instance))
                    return instance;
                return _builtOnce.Contains(type) ? _instances[type] = Build(type) : Build(type);
            }
        }

        public object Build(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray());
        }
    }
}

namespace Oblatix.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public class PluginSpec
    {
        public PluginSpec(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A plug-in's data folder is named after its assembly, in the folder that PLUGIN_DATA_FOLDER
    /// names, else in the user's local application data.
    /// </summary>
    public class PluginContext
    {
        public PluginContext(Assembly assembly)
        {
            Spec = new PluginSpec(assembly.GetName().Name);
            DataFolder = Path.Combine(Environment.GetEnvironmentVariable("PLUGIN_DATA_FOLDER") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Backend", "Plugins"), Spec.Name);
        }

        public PluginSpec Spec { get; }
        public string DataFolder { get; }
    }
}

namespace Oblatix.ManicTime.Shared.Plugins.ActivityTimelines
{
    [Flags]
    public enum SynchronizerAction
    {
        CreateActivity = 1
    }
}

namespace Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineType(TimelineType timelineType);
        void RegisterTimelineFactory(string typeName, Func<Timeline> factory);
        void RegisterTimelineEntityFactory(string typeName, Func<Activity> factory);
    }

    public class TimelineTypeRegistry : ITimelineTypeRegistry
    {
        public List<TimelineType> TimelineTypes { get; } = new List<TimelineType>();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new Dictionary<string, Func<Timeline>>();
        public Dictionary<string, Func<Activity>> TimelineEntityFactories { get; } = new Dictionary<string, Func<Activity>>();

        public void RegisterTimelineType(TimelineType timelineType)
        {
            TimelineTypes.Add(timelineType);
        }

        public void RegisterTimelineFactory(string typeName, Func<Timeline> factory)
        {
            TimelineFactories[typeName] = factory;
        }

        public void RegisterTimelineEntityFactory(string typeName, Func<Activity> factory)
        {
            TimelineEntityFactories[typeName] = factory;
        }
    }
}

namespace Oblatix.ManicTime.Client.ActivityTimelines
{
    public class SourceType
    {
        private readonly Func<string> _getDisplayName;
        private Func<string> _getDescription = () => null;

        public SourceType(string name, Func<string> getDisplayName, int actions)
        {
            Name = name;
            _getDisplayName = getDisplayName;
            Actions = actions;
        }

        public string Name { get; }
        public int Actions { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public string DisplayName => _getDisplayName();
        public string Description => _getDescription();

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            _getDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory);
    }

    public class SourceTypeRegistry : ISourceTypeRegistry
    {
        public List<SourceType> SourceTypes { get; } = new List<SourceType>();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> AddTimelineViewModelFactories { get; } = new Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();

        public void RegisterSourceType(SourceType sourceType)
        {
            SourceTypes.Add(sourceType);
        }

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader)
        {
            DayViewLoaders[sourceTypeName] = dayViewLoader;
        }

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher)
        {
            ActivityFetchers[sourceTypeName] = activityFetcher;
        }

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory)
        {
            AddTimelineViewModelFactories[sourceTypeName] = factory;
        }
    }
}

namespace Oblatix.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        /// <summary>
        /// startDate and endDate are calendar-day numbers; endDate is included.
        /// </summary>
        IEnumerable<Activity> Enumerate(Timeline[] timelines, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Oblatix.ManicTime.Client.Views.DayView
{
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }
}

// The host application's part, and no more: it builds the host's services, constructs each
// [Plugin] class of the plug-in assemblies beside it through the object builder, and prints what
// they registered; its commands run a timeline's day view or activity search, and the tag cleanup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.ActivityTimelines;
using Oblatix.ManicTime.Common.ActivityTimelines.GroupLists;
using Oblatix.ManicTime.Common.ActivityTimelines.Groups;
using Oblatix.ManicTime.Common.ActivityTimelines.Timelines;
using Oblatix.ManicTime.Common.Localization;
using Oblatix.ManicTime.Common.ObjectBuilding;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.GroupLists;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using TagPlugins.LocalTagTimeline;

namespace Start
{
    public class Host
    {
        public const string TagTimelineTypeName = "ManicTime/Tags";

        public ServiceContainer Services { get; } = new ServiceContainer();
        public TimelineTypeRegistry TimelineTypes { get; } = new TimelineTypeRegistry();
        public SourceTypeRegistry SourceTypes { get; } = new SourceTypeRegistry();
        public LocalTimelineStore TagStore { get; }

        public Host()
        {
            var eventHub = new EventHub();
            TagStore = new LocalTimelineStore(eventHub);
            Services.RegisterInstance<IServiceLocator>(Services);
            Services.RegisterInstance<IServiceRegistry>(Services);
            Services.RegisterInstance<IObjectBuilder>(Services);
            Services.RegisterInstance<ITimelineTypeRegistry>(TimelineTypes);
            Services.RegisterInstance<ISourceTypeRegistry>(SourceTypes);
            Services.RegisterInstance<ITimelineFactory>(new TimelineFactory(TimelineTypes));
            Services.RegisterInstance<ITimelineEntityFactory>(new TimelineEntityFactory(TimelineTypes));
            Services.RegisterInstance(Translation.Current);
            Services.RegisterInstance<IEventHub>(eventHub);
            Services.RegisterInstance<ITimelineRepository>(TagStore);
            Services.RegisterInstance<IGroupRepository>(TagStore);
            Services.RegisterInstance<IGroupListRepository>(TagStore);
            Services.Build<TagCleaner>();
        }

        /// <summary>
        /// Constructs the plug-ins and writes what each registered.
        /// </summary>
        public void LoadPlugins(TextWriter report)
        {
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "ClientPlugins.*.dll").OrderBy(f => f))
            {
                var assembly = Assembly.LoadFrom(file);
                Services.RegisterInstance(new PluginContext(assembly));
                foreach (var type in LoadableTypes(assembly).Where(t => t.IsDefined(typeof(PluginAttribute), false)))
                {
                    int timelineTypes = TimelineTypes.TimelineTypes.Count, sourceTypes = SourceTypes.SourceTypes.Count;
                    Services.Build(type);
                    report.WriteLine("{0} ({1})", type.Name, assembly.GetName().Name);
                    foreach (var t in TimelineTypes.TimelineTypes.Skip(timelineTypes))
                        report.WriteLine("  timeline type {0}: {1}; allows several: {2}; timeline factory: {3}; entity factory: {4}", t.Name, t.GetDefaultDisplayName(), YesNo(t.AllowMultipleInstances),
                            YesNo(TimelineTypes.TimelineFactories.ContainsKey(t.Name)), YesNo(TimelineTypes.TimelineEntityFactories.ContainsKey(t.Name)));
                    foreach (var s in SourceTypes.SourceTypes.Skip(sourceTypes))
                        report.WriteLine("  source type {0}: {1}\n    description: {2}\n    help topic: {3}\n    image: {4}\n    day-view loader: {5}; activity fetcher: {6}; wizard factory: {7}", s.Name, s.DisplayName, s.Description, s.HelpTopic, s.Icon32Path,
                            YesNo(SourceTypes.DayViewLoaders.ContainsKey(s.Name)), YesNo(SourceTypes.ActivityFetchers.ContainsKey(s.Name)), YesNo(SourceTypes.AddTimelineViewModelFactories.ContainsKey(s.Name)));
                }
            }
        }

        public Timeline CreateTimeline(string type, string settings)
        {
            var timeline = Services.GetInstance<ITimelineFactory>().CreateTimeline(type, type);
            timeline.TextData = settings;
            return timeline;
        }

        /// <summary>
        /// Runs the day-view loader registered for the timelines' type on all of them at once, and
        /// answers each report it makes: the timeline, its result and its exception.
        /// </summary>
        public List<Tuple<Timeline, DayViewLoadResult, Exception>> LoadEach(Timeline[] timelines, DateTime from, DateTime to)
        {
            var reports = new List<Tuple<Timeline, DayViewLoadResult, Exception>>();
            var done = new CountdownEvent(timelines.Length);
            SourceTypes.DayViewLoaders[timelines[0].TypeName].BeginLoad(timelines.ToDictionary(t => t, t => (object)null), from, to, (results, e) =>
            {
                lock (reports)
                    reports.AddRange(results.Select(r => Tuple.Create(r.Key, r.Value, e)));
                done.Signal();
            });
            done.Wait();
            return reports;
        }

        public Activity[] LoadDayView(Timeline timeline, DateTime from, DateTime to)
        {
            var report = LoadEach(new[] { timeline }, from, to).Single();
            if (report.Item3 != null)
                throw report.Item3;
            return report.Item2.Activities;
        }

        public Activity[] Search(Timeline timeline, DateTime first, DateTime last)
        {
            return SourceTypes.ActivityFetchers[timeline.TypeName].Enumerate(new[] { timeline }, CalendarDate(first), CalendarDate(last), null, false).ToArray();
        }

        public static int CalendarDate(DateTime date)
        {
            return (int)(date.Ticks / TimeSpan.TicksPerDay);
        }

        /// <summary>
        /// Loads the tag timeline from lines "tag NAME", "list NAME TAG..." and "activity NAME
        /// TAG-OR-LIST".
        /// </summary>
        public void LoadTags(IEnumerable<string> lines)
        {
            var timeline = new Timeline(null, TagTimelineTypeName, null, null) { TimelineId = 1 };
            TagStore.Timelines.Add(timeline);
            foreach (var words in lines.Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 1))
            {
                if (words[0] == "tag")
                    TagStore.Groups.Add(new Group { Timeline = timeline, DisplayName = words[1] });
                else if (words[0] == "list")
                {
                    var list = new GroupList { Timeline = timeline, DisplayName = words[1] };
                    list.Groups.AddRange(words.Skip(2).Select(n => TagStore.Groups.Single(g => g.DisplayName == n)));
                    TagStore.GroupLists.Add(list);
                }
                else if (words[0] == "activity")
                    TagStore.Activities.Add(new Activity { Timeline = timeline, DisplayName = words[1], GroupList = TagStore.GroupLists.FirstOrDefault(l => l.DisplayName == words[2]), Group = TagStore.Groups.FirstOrDefault(g => g.DisplayName == words[2]) });
            }
        }

        public void DeleteActivities(string[] names)
        {
            TagStore.CommitActivities(new Activity[0], new Activity[0], TagStore.Activities.Where(a => names.Contains(a.DisplayName)).ToArray(), new Activity[0]);
        }

        /// <summary>
        /// Runs this thread's dispatcher until done() holds, and for the time given after that.
        /// </summary>
        public static void RunDispatcher(Func<bool> done, TimeSpan after)
        {
            var frame = new DispatcherFrame();
            DateTime? doneAt = null;
            var watch = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            watch.Tick += (s, e) =>
            {
                if (doneAt == null && done())
                    doneAt = DateTime.Now;
                frame.Continue = doneAt == null || DateTime.Now - doneAt < after;
            };
            watch.Start();
            Dispatcher.PushFrame(frame);
            watch.Stop();
        }

        /// <summary>
        /// Mono has no WPF, so the types built on it, the views among them, can't load here.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static string YesNo(bool value)
        {
            return value ? "yes" : "no";
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var host = new Host();
            host.LoadPlugins(args.Length == 0 ? Console.Out : TextWriter.Null);
            try
            {
                if (args.Length == 5 && (args[0] == "dayview" || args[0] == "search"))
                {
                    var timeline = host.CreateTimeline(args[1], File.ReadAllText(args[2]));
                    var from = DateTime.Parse(args[3]);
                    var to = DateTime.Parse(args[4]);
                    Console.WriteLine(timeline.GetDefaultDisplayName());
                    foreach (var a in args[0] == "dayview" ? host.LoadDayView(timeline, from, to) : host.Search(timeline, from, to))
                        Console.WriteLine("{0} #{1:X6}  {2:yyyy-MM-dd HH:mm} - {3:yyyy-MM-dd HH:mm}  {4}{5}", a.Group.DisplayName, a.Group.Color, a.StartTime, a.EndTime, a.DisplayName, a.IsActive ? "" : "  (inactive)");
                }
                else if (args.Length > 1 && args[0] == "tags")
                {
                    host.LoadTags(File.ReadAllLines(args[1]));
                    host.DeleteActivities(args.Skip(2).ToArray());
                    // The cleanup runs three seconds after the change; a second more shows it quiet.
                    Host.RunDispatcher(() => host.TagStore.CleanupChecks > 0, TimeSpan.FromSeconds(1));
                    Console.WriteLine("tags left: " + string.Join(", ", host.TagStore.Groups.Select(g => g.DisplayName)));
                    Console.WriteLine("tag lists left: " + string.Join(", ", host.TagStore.GroupLists.Select(l => l.DisplayName)));
                }
                else if (args.Length > 0)
                {
                    Console.Error.WriteLine("usage: Start.exe [dayview|search TYPE SETTINGS FROM TO | tags FILE ACTIVITY...]");
                    return 2;
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.GetBaseException().Message);
                return 1;
            }
        }
    }
}

/*
 * Registers the Google Calendar source with the host when the plugin is constructed. The calendar
 * service, timeline type and factories, day view loader, add-timeline wizard, source type and
 * activity fetcher are all registered under the same SourceTypeName key. The calendar service is
 * registered before any objects are built with objectBuilder.
 */
using Oblatix.ManicTime.Client.ActivityTimelines;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.ObjectBuilding;
using Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// The host creates this class and supplies every constructor argument; all the work happens in
    /// the constructor.
    /// </summary>
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        /// <summary>
        /// SourceTypeName and TimelineTypeName hold the same string, so the timeline type and the
        /// source type share one key.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        
        /// <summary>
        /// This is a translation key, not display text; it is resolved through the translator each
        /// time a name is requested.
        /// </summary>
        private const string GoogleCalendarLoaderPluginName = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext,
            IServiceRegistry serviceRegistry)
        {
            // Register services
            var googleCalendarService = new GoogleCalendarService(pluginContext.DataFolder);
            // A single service instance is created here, bound to the plugin's data folder.
            serviceRegistry.RegisterInstance(googleCalendarService);
            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            // A single day view loader is built here and later registered with sourceTypeRegistry.
            var dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();
            // The name is passed as a lambda so it is translated when it is asked for; allowing
            // multiple instances lets the user add several Google Calendar timelines.
            var timelineType = new TimelineType(pluginContext.Spec, SourceTypeName, () => translator.GetString(GoogleCalendarLoaderPluginName))
                .WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimelineType(timelineType);

            // Each call creates a new timeline that uses the "white.png" icon and a name formatted
            // from that timeline's own DisplayName.
            timelineTypeRegistry.RegisterTimelineFactory(SourceTypeName, () => new GoogleCalendarTimeline(
                timelineType, 
                SourceTypeName, "white.png",
                timeline => Translations.GoogleCalendar_FormattedTimelineName(
                    timeline.DisplayName)));

            // Every entity on this timeline is created as a GenericSingleGroupActivity.
            timelineTypeRegistry.RegisterTimelineEntityFactory(SourceTypeName, () => new GenericSingleGroupActivity());

            // Loader that loads the same loader as we have for the day view
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, dayViewLoader);

            // Wizard that is opened when the user adds a new Google Calendar
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName,
                serviceLocator.GetInstance<ClientPlugins.Timelines.GoogleCalendar.Wizard.AddGoogleCalendarTimelineViewModel>);

            // The help topic, the icon and the lazily translated description are attached to the
            // source type before it is registered.
            var googleCalendarSourceType = new SourceType(
                SourceTypeName,
                () => translator.GetString(GoogleCalendarLoaderPluginName),
                5)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                .WithIcon32Path("GoogleCalendar.png")
                .WithGetDescription(() => translator.GetString("ManicTime.Plugin.GoogleCalendar.Description"));
            sourceTypeRegistry.RegisterSourceType(googleCalendarSourceType);

            // The activity fetcher is built through objectBuilder and registered under the same
            // SourceTypeName key as everything above.
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());       
        }
    }
}

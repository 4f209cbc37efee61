/*
 * Registers the Outlook.com calendar timeline and source types with the host when the plugin is
 * constructed. The timeline part registers a type that allows multiple instances, a factory that
 * creates OutlookDotComCalendarTimeline over the generic group type, and
 * GenericSingleGroupActivity as the entity factory. The source part registers the day view loader,
 * the wizard's view model factory, the source type with its help topic, icon and description, and
 * the activity fetcher.
 */
using System.Windows;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Common.ObjectBuilding;
using Oblatix.ManicTime.Common.Plugins.Timelines.Generic.GenericSingleGroup;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ActivityTimelines;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.ManicTime.Client.ActivityTimelines;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
    [Plugin]
    public class OutlookDotComCalendarLoaderPlugin
    {
        /// <summary>
        /// One translation key names both the timeline type and the source type.
        /// </summary>
        private const string TranslationKeyOutlookDotComCalendar = "ManicTime.Plugin.OutlookDotComCalendar.Name";

        /// <summary>
        /// SourceTypeName and TimelineTypeName hold the same string. The source registrations below
        /// are keyed by the first, and the timeline registrations by the second.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookDotComCalendar";
        public const string TimelineTypeName = "ManicTime/OutlookDotComCalendar";

        private readonly ITranslator _translator;

        public OutlookDotComCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            _translator = translator;
            // The loader is declared outside both blocks because the timeline block builds it and
            // the source block registers it, so one instance serves both.
            OutlookDotComCalendarDayViewLoader dayViewLoader;
            //Timelines
            {
                dayViewLoader = objectBuilder.Build<OutlookDotComCalendarDayViewLoader>();

                // The display name is passed as a callback, so the translator is asked each time
                // the name is needed rather than once at registration.
                var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => _translator.GetString(TranslationKeyOutlookDotComCalendar))
                    .WithAllowMultipleInstances(true)
                    ;

                timelineTypeRegistry.RegisterTimelineType(timelineType);
                timelineTypeRegistry.RegisterTimelineFactory(
                    TimelineTypeName,
                    () => new OutlookDotComCalendarTimeline(
                        timelineType,
                        TimelineTypeName,
                        "ManicTime/Generic/Group",
                        t => t.TimelineType.GetDefaultDisplayName()));
                timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new GenericSingleGroupActivity());
            }

            //Sources
            {
                sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, dayViewLoader);

                // A method group is passed here, not a view model, so the service locator is
                // queried each time the factory is invoked.
                sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, serviceLocator.GetInstance<Wizard.AddOutlookDotComCalendarSourceTimelineViewModel>);

                sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => _translator.GetString(TranslationKeyOutlookDotComCalendar), (int)SynchronizerAction.CreateActivity)
                    .WithHelpTopic(WebTopics.HelpAddOutlookDotComTimeline)
                    .WithIcon32Path(@"pack://application:,,,/ClientPlugins.Timelines.OutlookDotComCalendar;component/Images/OutlookDotCom.png")
                    .WithGetDescription(() => translator.GetString("ManicTime.Plugin.OutlookDotComCalendar.Description")));

                // One fetcher instance is built here and registered for every request under this
                // source type.
                sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<OutlookDotComCalendarActivityFetcher>());
            }
        }

    }


}

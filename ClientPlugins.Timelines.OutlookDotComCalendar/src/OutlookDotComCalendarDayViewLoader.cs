/*
 * Loads calendar events for the day view on a thread-pool work item instead of the calling thread.
 * BeginLoad walks the timelines in turn, downloads each one's events for the requested local time
 * window through the importer, and reports each timeline separately through onLoadComplete. The
 * callback can therefore run several times, and it runs on the pool thread. A failure in one
 * timeline is reported with a null result and its exception, and the loop then goes on to the next
 * timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Client.BackgroundTasks;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
    public class OutlookDotComCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        public OutlookDotComCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory)
        {
            _timelineEntityFactory = timelineEntityFactory;
        }

        /// <summary>
        /// Only the keys of timelinesWithTimestamps are read; the timestamps are ignored. Each
        /// successful callback gets a one-entry dictionary holding the timeline's events, an empty
        /// folder array and null.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadPoolWrapper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => new DayViewLoadResult(
                                OutlookDotComCalendarImporter.GetEvents(
                                    ((OutlookDotComCalendarTimeline)t).OutlookDotComCalendars,
                                    () => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Groups.Group>(timeline),
                                    () => _timelineEntityFactory.Create<Activity>(timeline),
                                    fromLocalTime,
                                    toLocalTime),
                                new Folder[0],
                                null)),
                                null);
                        }
                        catch (Exception e)
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // This catch runs when something fails outside the per-timeline try, including
                    // an exception thrown by onLoadComplete inside the inner catch. It reports
                    // every timeline with a null result, so timelines that were already delivered
                    // can be reported a second time.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null),
                        e);
                }
            });
        }
    }
}

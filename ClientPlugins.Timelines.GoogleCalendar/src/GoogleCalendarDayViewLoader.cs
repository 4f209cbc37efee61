/*
 * Loads calendar events for the day view inside the delegate given to
 * ThreadPoolWrapper.QueueUserWorkItem. Each timeline is imported separately through
 * GoogleCalendarImporter.GetEvents over the exact fromLocalTime–toLocalTime range. Results reach
 * the caller only through onLoadComplete, once per timeline, so a failing calendar does not hold
 * back the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.BackgroundTasks;
using Oblatix.ManicTime.Client.Views.DayView;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Folders;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadPoolWrapper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure here, including the cast of a timeline of another type, is
                        // reported for this timeline alone with a null result and the exception,
                        // and the loop moves on.
                        try
                        {
                            // The dictionary holds only this timeline, so the callback receives
                            // results one timeline at a time rather than all at once.
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, t =>
                            {
                                var googleCalendarTimeline = (GoogleCalendarTimeline)t;
                                // The result carries the imported activities, an empty folder
                                // array and null for its last argument.
                                return new DayViewLoadResult(_googleCalendarImporter.GetEvents
                                (
                                    googleCalendarTimeline.TimelineKey,
                                    () => _timelineEntityFactory.Create<Group>(timeline),
                                    () => _timelineEntityFactory.Create<Activity>(timeline),
                                    googleCalendarTimeline.CalendarsToShow,
                                    fromLocalTime,
                                    toLocalTime
                                ),
                                new Folder[0], null);
                            }), null);
                        }
                        catch (Exception ex)
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(t => t, _ => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches errors outside the per-timeline try, such as from enumerating the
                    // keys. Every timeline in the request is then reported with a null result and
                    // the same exception.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, _=> (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}

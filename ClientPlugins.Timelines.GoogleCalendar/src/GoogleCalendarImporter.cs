/*
 * Fetches one timeline's events from GoogleCalendarService and turns each returned calendar into a
 * group and its events into activities, using the caller's factory delegates.
 */
using System;
using System.Linq;
using Oblatix.ManicTime.Client.LoadingActivities;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService)
        {
            _googleCalendarService = googleCalendarService;
        }

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            // Blocks until the async fetch finishes and rethrows its exception unwrapped.
            var groups = _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).GetAwaiter().GetResult();
            var activities = groups.SelectMany(cb =>
            {
                // One new group per calendar, shared by all of its activities.
                var group = createGroup();
                group.DisplayName = cb.Title;
                group.Color = cb.Color;
                group.SourceId = cb.Id;
                // Timed events are always kept. An all-day event is kept only if it covers the
                // whole window: for Mon 00:00 to Wed 00:00, a Monday all-day event ending Tue
                // 00:00 is dropped.
                return cb.CalendarEvents.Where
                    (
                        ce => !ce.IsAllDay || (ce.StartTime <= from && ce.EndTime >= to)
                    )
                    .Select(ce => createActivity().Init(ce.StartTime, ce.EndTime, group, ce.Summary));
            });
            // ToArray runs the lazy query once, so groups and activities are created here only.
            return activities.ToArray();
        }
    }
}

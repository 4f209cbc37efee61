/*
 * Turns a request for activities over a range of days into Google Calendar events. Each timeline
 * is cast to GoogleCalendarTimeline, its key and chosen calendars go to
 * GoogleCalendarImporter.GetEvents, and the per-timeline results are flattened into one sequence.
 */
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public IEnumerable<Activity> Enumerate(Timeline[] timelines, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Every timeline must be a GoogleCalendarTimeline or the cast throws. endDate is
            // raised by one before conversion, so the window runs to the start of the following
            // day and events on endDate are included.
            return timelines.SelectMany(t => _googleCalendarImporter.GetEvents
            (
                ((GoogleCalendarTimeline)t).TimelineKey,
                () => _timelineEntityFactory.Create<Group>(t),
                () => _timelineEntityFactory.Create<Activity>(t),
                ((GoogleCalendarTimeline) t).CalendarsToShow,
                DayStartShiftHelper.AsStartDateTime(startDate),
                DayStartShiftHelper.AsStartDateTime(endDate + 1)
            ));
        }
    }
}

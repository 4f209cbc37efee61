/*
 * Supplies the activities of Outlook.com calendar timelines for a range of whole days. Each
 * timeline is cast to OutlookDotComCalendarTimeline, and its calendars are read through
 * OutlookDotComCalendarImporter with group and activity factories bound to that timeline. The
 * results of all timelines are joined into one lazy sequence.
 */
using System.Collections.Generic;
using System.Linq;
using ManicTime.Client;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
    public class OutlookDotComCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        public OutlookDotComCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory)
        {
            _timelineEntityFactory = timelineEntityFactory;
        }

        /// <summary>
        /// endDate + 1 turns the inclusive last day into an exclusive bound: for startDate 5 and
        /// endDate 5, the window runs from AsStartDateTime(5) to AsStartDateTime(6). The query and
        /// matchAdditionalData arguments are not used, so every event in the window is returned.
        /// SelectMany is lazy, so no feed is downloaded until the caller enumerates.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline[] timelines, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            return timelines.SelectMany(timeline => OutlookDotComCalendarImporter.GetEvents(
                ((OutlookDotComCalendarTimeline)timeline).OutlookDotComCalendars,
                () => _timelineEntityFactory.Create<Oblatix.ManicTime.Plugins.Groups.Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline),
                DayStartShiftHelper.AsStartDateTime(startDate),
                DayStartShiftHelper.AsStartDateTime(endDate + 1)));
        }
    }
}

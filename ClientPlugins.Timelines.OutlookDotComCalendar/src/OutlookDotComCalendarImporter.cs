/*
 * Downloads iCalendar feeds and turns their events into activities. GetEvents creates one group
 * per calendar, named, coloured and keyed by the calendar's URL. It then has
 * GetEventsFromOneSource load that feed, expand its occurrences within the window and clip each
 * occurrence to the window. GetCalendarName reads a feed's title from the XML counterpart of the
 * same link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Plugins.AtomFeed;
using Oblatix.ManicTime.Common.Core.Activities;
using Oblatix.ManicTime.Common.Http;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Shared.Xml;
using DDay.iCal;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
    public static class OutlookDotComCalendarImporter
    {
        /// <summary>
        /// Calendars are loaded one after another. An exception from any of them, such as a
        /// malformed URL in new Uri or a failed download, ends the whole call, and the events of
        /// the other calendars are lost.
        /// </summary>
        public static Activity[] GetEvents(IEnumerable<OutlookDotComCalendar> calendars, Func<Oblatix.ManicTime.Plugins.Groups.Group> createGroup, Func<Activity> createActivity, DateTime from, DateTime to)
        {
            return calendars.SelectMany(c =>
            {
                var g = createGroup();
                g.DisplayName = c.Name;
                g.Color = c.Color;
                g.SourceId = c.URL;
                return GetEventsFromOneSource(
                    c.URL,
                    g,
                    createActivity,
                    from,
                    to);
            }).ToArray();
        }

        private static Activity[] GetEventsFromOneSource(string url, Oblatix.ManicTime.Plugins.Groups.Group group, Func<Activity> createActivity, DateTime from, DateTime to)
        {
            var calendar = iCalendar.LoadFromUri(new Uri(url));
            // Recurring items are expanded here into separate occurrences that fall between from
            // and to.
            var occurrences = ((IGetOccurrences)calendar).GetOccurrences(from, to);
            var i = 0;
            var events = new List<Activity>();

            foreach (var occurrence in occurrences)
            {
                var ev = occurrence.Source as Event;
                // Occurrences of to-dos and journal entries are not events and are skipped.
                if (ev == null)
                {
                    continue;
                }
                var activity = createActivity();
                // SourceId is the position of the event among those kept from this feed, counting
                // from 0. It is unique only within one calendar in one call, and it shifts when
                // the feed's events change.
                activity.SourceId = (i++).ToString();
                // For example, summary "Standup", location "Room 2" and categories Work and Daily
                // give "Standup (Room 2) [Work, Daily]". An empty location and no categories leave
                // just the summary.
                activity.DisplayName = ev.Summary
                    + (!string.IsNullOrEmpty(ev.Location) ? " (" + ev.Location + ")" : "")
                    + (ev.Categories != null && ev.Categories.Count > 0 ? " [" + string.Join(", ", ev.Categories) + "]" : "");
                activity.AdditionalData = ev.Summary;
                activity.Group = group;
                // An all-day occurrence is stretched to the whole requested window, whatever the
                // number of days it spans.
                if (ev.IsAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    if (activity is ICanSetIsActive) // all day event should not be active
                    {
                        ((ICanSetIsActive)activity).SetIsActive(false);
                    }
                }
                else
                {
                    // Timed occurrences are clipped to the window after conversion to local time.
                    // For example, 8:00–10:00 against a window starting at 9:00 becomes
                    // 9:00–10:00.
                    activity.StartTime = from > occurrence.Period.StartTime.Local.ToLocalTime() ? from : occurrence.Period.StartTime.Local.ToLocalTime();
                    activity.EndTime = to < occurrence.Period.EndTime.Local.ToLocalTime() ? to : occurrence.Period.EndTime.Local.ToLocalTime();
                }
                events.Add(activity);
            }
            return events.ToArray();
        }

        public static string GetCalendarName(string url)
        {
            var serializer = new MemoryXmlSerializer<FeedDto>();
            // Every ".ics" in the link is replaced, so ".../calendar.ics" becomes
            // ".../calendar.xml". The title is taken from that document.
            var feedUrl = url.Replace(".ics", ".xml");
            FeedDto dto;
            using (var s = new HttpStream(feedUrl))
            {
                var xml = s.GetAllText();
                dto = serializer.Deserialize(xml);
            }
            return dto.Title;
        }
    }
}

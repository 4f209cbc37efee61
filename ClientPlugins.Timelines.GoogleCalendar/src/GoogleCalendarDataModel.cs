/*
 * Turns Google Calendar API events into simple records whose times are local DateTime values;
 * CalendarGroup holds one calendar's converted events together with its id, title and colour.
 */
using Google.Apis.Calendar.v3.Data;
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool IsAllDay { get; set; }

        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            var calendarEvent = new CalendarEvent()
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
            };

            // An event with no DateTime on its start is treated as all-day, because the API puts a
            // date-only value in Start.Date for such events and leaves Start.DateTime empty.
            calendarEvent.IsAllDay = googleEvent.Start.DateTime == null;

            // Timed events are shifted to local time; for all-day events the date string is parsed
            // and kept at midnight, with no time-zone shift, so the event stays on its calendar
            // day.
            calendarEvent.StartTime = googleEvent.Start.DateTime != null ?
                googleEvent.Start.DateTime.GetValueOrDefault().ToLocalTime() :
                Convert.ToDateTime(googleEvent.Start.Date).Date;

            // The end follows the same rule as the start; for all-day events the API's end date is
            // exclusive, so a one-day event ends at midnight of the following day.
            calendarEvent.EndTime = googleEvent.End.DateTime != null ?
                googleEvent.End.DateTime.GetValueOrDefault().ToLocalTime() :
                Convert.ToDateTime(googleEvent.End.Date).Date;

            return calendarEvent;
        }
    }
}

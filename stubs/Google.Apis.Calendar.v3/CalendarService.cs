// Stand-in for the Google Calendar API client (Google.Apis.Calendar.v3), which is not served here,
// and for Google's server, which can't be reached: one account's calendar list, colours and events
// are read from the JSON file that GOOGLE_CALENDAR_ACCOUNT names, in the API's own shapes:
// { "calendarList": { "items": [...] }, "colors": { "calendar": {...} }, "events": { "<calendar id>": { "items": [...] } } }.
// It has no recurrence rules, so each event stands once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public CalendarService(BaseClientService.Initializer initializer)
        {
            Initializer = initializer;
        }

        public BaseClientService.Initializer Initializer { get; }
        public ColorsResource Colors { get; } = new ColorsResource();
        public CalendarListResource CalendarList { get; } = new CalendarListResource();
        public EventsResource Events { get; } = new EventsResource();

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    internal class Account
    {
        public CalendarList CalendarList { get; set; }
        public Colors Colors { get; set; }
        public Dictionary<string, Events> Events { get; set; }

        public static Task<Account> LoadAsync()
        {
            return Task.Run(() => JsonConvert.DeserializeObject<Account>(File.ReadAllText(Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_ACCOUNT"))));
        }
    }

    public class ColorsResource
    {
        public GetRequest Get()
        {
            return new GetRequest();
        }

        public class GetRequest
        {
            public async Task<Colors> ExecuteAsync()
            {
                return (await Account.LoadAsync()).Colors;
            }
        }
    }

    public class CalendarListResource
    {
        public ListRequest List()
        {
            return new ListRequest();
        }

        public class ListRequest
        {
            public async Task<CalendarList> ExecuteAsync()
            {
                return (await Account.LoadAsync()).CalendarList;
            }
        }
    }

    public class EventsResource
    {
        public ListRequest List(string calendarId)
        {
            return new ListRequest(calendarId);
        }

        public class ListRequest
        {
            private readonly string _calendarId;

            public ListRequest(string calendarId)
            {
                _calendarId = calendarId;
            }

            public DateTime? TimeMin { get; set; }
            public DateTime? TimeMax { get; set; }
            /// <summary>
            /// SingleEvents is stored but never read in this stub. In the Google Calendar API, true
            /// makes the list return each instance of a recurring event rather than the recurring
            /// event itself.
            /// </summary>
            public bool? SingleEvents { get; set; }

            /// <summary>
            /// The calendar's events that overlap TimeMin to TimeMax.
            /// </summary>
            public async Task<Events> ExecuteAsync()
            {
                Events events;
                var items = (await Account.LoadAsync()).Events.TryGetValue(_calendarId, out events) ? events.Items : new List<Event>();
                // This stub returns every matching event in one list, with no paging. The Google
                // Calendar API returns at most one page per request, together with a token for
                // asking for the next page.
                return new Events { Items = items.Where(e => (TimeMax == null || Local(e.Start) < TimeMax) && (TimeMin == null || Local(e.End) > TimeMin)).ToList() };
            }

            private static DateTime Local(EventDateTime time)
            {
                return time.DateTime ?? DateTime.Parse(time.Date);
            }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Foreground { get; set; }
        public string Background { get; set; }
    }

    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string BackgroundColor { get; set; }
        public string ColorId { get; set; }
        public bool? Selected { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    /// <summary>
    /// A timed event has DateTime; an all-day event has Date alone, as yyyy-MM-dd.
    /// </summary>
    public class EventDateTime
    {
        public DateTime? DateTime { get; set; }
        public string Date { get; set; }
    }
}

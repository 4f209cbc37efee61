// Stand-in for the DDay.iCal library, which is not served here: it reads an iCalendar feed's
// VEVENTs and VTODOs (SUMMARY, LOCATION, CATEGORIES, DTSTART, DTEND) and answers each one that
// overlaps a range once. Recurrence rules are not expanded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DDay.iCal
{
    public interface IGetOccurrences
    {
        IList<Occurrence> GetOccurrences(DateTime startTime, DateTime endTime);
    }

    public class iCalendar : IGetOccurrences
    {
        public IList<RecurringComponent> Components { get; } = new List<RecurringComponent>();

        /// <summary>
        /// Downloads the feed over http or https and parses it.
        /// </summary>
        public static iCalendar LoadFromUri(Uri uri)
        {
            // This stub's LoadFromUri gives back a single calendar, while DDay.iCal's LoadFromUri
            // gives back a collection of the calendars that the feed holds.
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return Parse(client.DownloadString(uri));
        }

        public static iCalendar Parse(string text)
        {
            var calendar = new iCalendar();
            var components = new Stack<string>();
            RecurringComponent ev = null;
            foreach (var line in Regex.Replace(text, @"\r?\n[ \t]", "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The name and its parameters end at the first colon outside quotes.
                var nameLength = Regex.Match(line, "^(?:[^\":]|\"[^\"]*\")*:").Length - 1;
                if (nameLength < 0)
                    continue;
                var parameters = line.Substring(0, nameLength).Split(';');
                var value = line.Substring(nameLength + 1);
                var name = parameters[0].ToUpperInvariant();
                if (name == "BEGIN")
                {
                    components.Push(value);
                    if (value == "VEVENT")
                        ev = new Event();
                    else if (value == "VTODO")
                        ev = new Todo();
                }
                else if (name == "END" && components.Count > 0 && IsComponent(components.Pop()))
                {
                    if (ev.End == default(DateTime))
                        ev.End = ev.IsAllDay ? ev.Start.AddDays(1) : ev.Start;
                    calendar.Components.Add(ev);
                }
                else if (components.Count == 0 || !IsComponent(components.Peek()))
                    continue;
                else if (name == "SUMMARY")
                    ev.Summary = Unescape(value);
                else if (name == "LOCATION")
                    ev.Location = Unescape(value);
                else if (name == "CATEGORIES")
                    ev.Categories.AddRange(Regex.Split(value, @"(?<!\\),").Select(Unescape));
                else if (name == "DTSTART")
                {
                    ev.IsAllDay = value.Length == 8;
                    ev.Start = ParseTime(parameters, value);
                }
                else if (name == "DTEND")
                    ev.End = ParseTime(parameters, value);
            }
            return calendar;
        }

        public IList<Occurrence> GetOccurrences(DateTime startTime, DateTime endTime)
        {
            return Components.Where(e => e.Start < endTime && e.End > startTime).Select(e => new Occurrence(e, new Period(e.Start, e.End))).ToList();
        }

        /// <summary>
        /// A date (yyyyMMdd) is local midnight; a time is UTC when it ends in Z, else in the zone
        /// that TZID names, else local. A zone that this machine doesn't know counts as local.
        /// </summary>
        private static DateTime ParseTime(string[] parameters, string value)
        {
            if (value.Length == 8)
                return DateTime.SpecifyKind(DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture), DateTimeKind.Local);
            var time = DateTime.ParseExact(value.TrimEnd('Z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            if (value.EndsWith("Z"))
                return DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
            var tzid = parameters.FirstOrDefault(p => p.StartsWith("TZID="));
            try
            {
                if (tzid != null)
                    return TimeZoneInfo.ConvertTime(time, TimeZoneInfo.FindSystemTimeZoneById(tzid.Substring(5).Trim('"')), TimeZoneInfo.Local);
            }
            catch (TimeZoneNotFoundException)
            {
            }
            return DateTime.SpecifyKind(time, DateTimeKind.Local);
        }

        private static bool IsComponent(string name)
        {
            return name == "VEVENT" || name == "VTODO";
        }

        private static string Unescape(string value)
        {
            return Regex.Replace(value, @"\\([\\,;nN])", m => m.Groups[1].Value.ToUpperInvariant() == "N" ? "\n" : m.Groups[1].Value);
        }
    }

    public class RecurringComponent
    {
        public string Summary { get; set; }
        public string Location { get; set; }
        public List<string> Categories { get; } = new List<string>();
        public bool IsAllDay { get; set; }
        internal DateTime Start { get; set; }
        internal DateTime End { get; set; }
    }

    public class Event : RecurringComponent
    {
    }

    public class Todo : RecurringComponent
    {
    }

    public class Occurrence
    {
        public Occurrence(object source, Period period)
        {
            Source = source;
            Period = period;
        }

        public object Source { get; }
        public Period Period { get; }
    }

    public class Period
    {
        public Period(DateTime startTime, DateTime endTime)
        {
            StartTime = new iCalDateTime(startTime);
            EndTime = new iCalDateTime(endTime);
        }

        public iCalDateTime StartTime { get; }
        public iCalDateTime EndTime { get; }
    }

    public class iCalDateTime
    {
        public iCalDateTime(DateTime local)
        {
            Local = local;
        }

        /// <summary>
        /// In this stub, Local hands back the DateTime exactly as it was passed, with no
        /// conversion. DDay.iCal's Local converts the value to this machine's local time. Here the
        /// conversion has already happened in ParseTime, before the value reaches Period.
        /// </summary>
        public DateTime Local { get; }
    }
}

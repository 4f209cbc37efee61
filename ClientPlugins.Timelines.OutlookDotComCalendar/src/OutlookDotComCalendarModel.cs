/*
 * Holds the calendar list that a timeline draws from and keeps it in the timeline's text data.
 * OutlookDotComCalendar describes one feed: its name, colour and link.
 * OutlookDotComCalendarTextData wraps the list for serialization. OutlookDotComCalendarTimeline
 * exposes the list through a serializer it creates lazily, and the timeline's TextData is read and
 * written through that same serializer.
 */
using System;
using System.Collections.Generic;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookDotComCalendar
{
    [Serializable]
    public class OutlookDotComCalendar 
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public string URL { get; set; }
    }

    [Serializable]
    public class OutlookDotComCalendarTextData
    {
        private List<OutlookDotComCalendar> _outlookDotComCalendars; 
        public List<OutlookDotComCalendar> OutlookDotComCalendars { get { return _outlookDotComCalendars; } set { _outlookDotComCalendars = value; } }
    }

    public class OutlookDotComCalendarTimeline : Timeline
    {
        private TextDataSerializer<OutlookDotComCalendarTextData> _textDataSerializer;

        private TextDataSerializer<OutlookDotComCalendarTextData> TextDataSerializer
        {
            get
            {
                // The serializer is created on first use, so the getters and setters below all
                // share one instance.
                return _textDataSerializer ?? (_textDataSerializer = new TextDataSerializer<OutlookDotComCalendarTextData>());
            }
        }

        public override string TextData
        {
            get
            {
                return TextDataSerializer.TextData;
            }
            set
            {
                TextDataSerializer.TextData = value;
            }
        }

        public List<OutlookDotComCalendar> OutlookDotComCalendars
        {
            get
            {
                // When the stored list is null, a new empty list is assigned through the setter
                // and returned, because an assignment expression yields the assigned value.
                return TextDataSerializer.Get().OutlookDotComCalendars ?? (OutlookDotComCalendars = new List<OutlookDotComCalendar>());
            }
            set
            {
                // The change check compares list references. Assigning the same list instance
                // again therefore counts as unchanged, even if its contents were modified.
                TextDataSerializer.Set(() => TextDataSerializer.Get().OutlookDotComCalendars == value, () => TextDataSerializer.Get().OutlookDotComCalendars = value);
            }
        }

        public OutlookDotComCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}

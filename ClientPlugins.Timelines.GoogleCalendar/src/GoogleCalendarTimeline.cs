/*
 * Calendar timeline whose settings live in a GoogleCalendarTextData object managed by a
 * TextDataSerializer; TextData exchanges the serialized text with the base Timeline, and the typed
 * properties read or change individual fields through that same serializer.
 */
using Oblatix.ManicTime.Plugins.Timelines;
using System;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarTimeline : Timeline
	{
		public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
				: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}

		private TextDataSerializer<GoogleCalendarTextData> _serializer;
		private TextDataSerializer<GoogleCalendarTextData> Serializer
		{
			// Created on first access, so TextData and every typed property share one serializer
			// instance.
			get { return _serializer ?? (_serializer = new TextDataSerializer<GoogleCalendarTextData>()); }
		}

		public override string TextData
		{
			get { return Serializer.TextData; }
			set { Serializer.TextData = value; }
		}

		public Int32 GroupColor
		{
			get { return Serializer.Get().GroupColor; }
			set { Serializer.Set(() => Serializer.Get().GroupColor == value, () => Serializer.Get().GroupColor = value); }
		}

		public string[] CalendarsToShow
		{
			get { return Serializer.Get().CalendarsToShow; }
			// The check uses ==, which compares array references, so a new array holding identical
			// items still counts as a different value.
			set { Serializer.Set(() => Serializer.Get().CalendarsToShow == value, () => Serializer.Get().CalendarsToShow = value); }
		}

		public string TimelineKey
		{
			get { return Serializer.Get().TimelineKey; }
			set { Serializer.Set(() => Serializer.Get().TimelineKey.Is(value), () => Serializer.Get().TimelineKey = value); }
		}
	}
}

/*
 * Serializable settings record for a calendar timeline: a group color, a timeline key and the
 * calendars to show, each exposed through a plain property.
 */
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	[Serializable]
	public class GoogleCalendarTextData
	{

		private int _groupColor;
		private string _timelineKey;
		private string[] _calendarsToShow;

		public int GroupColor
		{
			get { return _groupColor; }
			set { _groupColor = value; }
		}

		public string TimelineKey
		{
			get { return _timelineKey; }
			set { _timelineKey = value; }
		}

		public string[] CalendarsToShow
		{
			get { return _calendarsToShow; }
			set { _calendarsToShow = value; }
		}
	}
}

using Oblatix.ManicTime.Plugins;

namespace ClientPlugins.Timelines.GoogleCalendar {
	/// <summary>
	/// The wizard's strings, kept with the plug-in's other strings.
	/// </summary>
	internal static class ClientPluginsResources {

		/// <summary>
		/// Google Calendar
		/// </summary>
		public static string Timeline_Google_Calendar
		{
			get { return Translator.GetString (typeof (ClientPluginsResources), "ManicTime.Plugin.GoogleCalendar.Timeline_Google_Calendar"); }
		}

		/// <summary>
		/// Select at least one calendar.
		/// </summary>
		public static string Error_Google_Calendar_NoSelection
		{
			get { return Translator.GetString (typeof (ClientPluginsResources), "ManicTime.Plugin.GoogleCalendar.Error_Google_Calendar_NoSelection"); }
		}
	}
}

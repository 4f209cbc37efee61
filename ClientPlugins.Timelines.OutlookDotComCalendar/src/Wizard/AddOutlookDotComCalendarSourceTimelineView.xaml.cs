using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookDotComCalendar.Wizard
{
    public partial class AddOutlookDotComCalendarSourceTimelineView : ViewControl
    {
        /// <summary>
        /// The add-timeline wizard's page: the calendars' links, one a line, the title and the
        /// update interval in seconds.
        /// </summary>
        public AddOutlookDotComCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}

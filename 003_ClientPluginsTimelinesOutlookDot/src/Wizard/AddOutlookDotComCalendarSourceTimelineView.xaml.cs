using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookDotComCalendar.Wizard
{
    public partial class AddOutlookDotComCalendarSourceTimelineView : ViewControl
    {
        /// <summary>
        /// The view has no content of its own; it serves as the host for the add-timeline wizard.
        /// </summary>
        public AddOutlookDotComCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}

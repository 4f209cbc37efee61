/*
 * Builds the WPF control from its XAML markup; the constructor must call InitializeComponent
 * before the view can show anything.
 */
using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard {
  /// <summary>
  /// The view of AddGoogleCalendarTimelineViewModel.
  /// </summary>
  public partial class AddGoogleCalendarTimelineView : ViewControl {
    public AddGoogleCalendarTimelineView() {
      this.InitializeComponent();
    }
  }
}

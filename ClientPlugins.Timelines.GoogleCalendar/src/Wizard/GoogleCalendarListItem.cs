namespace ClientPlugins.Timelines.GoogleCalendar.Wizard {
  /// <summary>
  /// One calendar of the account, as the wizard lists it with a check box.
  /// </summary>
  public class GoogleCalendarListItem {
    public bool IsChecked { get; set; }

    public string Summary { get; set; }

    public string Id { get; set; }

    public string Description { get; set; }

    public System.Windows.Media.Color BackgroundColor { get; set; }
  } // class GoogleCalendarListItem
}

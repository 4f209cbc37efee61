/*
 * Drives a single wizard page that connects a Google Calendar timeline and lets the user pick
 * which calendars it shows. For a new timeline, AuthorizeCommand first gets credentials under a
 * key generated once per instance and then loads the calendar list under that same key. When
 * editing, the page loads the list under the timeline's stored key as soon as the view loads and
 * pre-checks the calendars the timeline already shows. Moving on runs AddTimeline on the UI
 * dispatcher. It requires at least one checked calendar and records the timeline in the shared
 * wizard state as added or updated. Cancelling while authorization runs aborts it and closes the
 * wizard.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Oblatix.ManicTime.Client.Main.Views;
using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Contracts;
using Oblatix.ManicTime.Common.Core;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard {
  public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState> {
    /// <summary>
    /// A new timeline stores this key as its TimelineKey, so the credentials obtained during
    /// authorization and the saved timeline refer to the same key.
    /// </summary>
    private readonly string newTimelineKey = Guid.NewGuid().ToString();
    private readonly ITimelineFactory timelineFactory;
    private readonly GoogleCalendarService googleCalendarService;
    private string title;
    private bool connectionStatusVisible = false;
    private Exception error;
    private GoogleCalendarListItem[] calendarList;
    private bool calendarListVisible = false;
    private bool connectionSuccessful;
    private Google.Apis.Auth.OAuth2.UserCredential userCredential;
    /// <summary>
    /// This is non-null only while AuthorizeCommandExecute awaits authorization, and OnCancel uses
    /// that to decide whether to act.
    /// </summary>
    private CancellationTokenSource authorizationInProgress;

    public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService) {
      this.timelineFactory = timelineFactory;
      this.googleCalendarService = googleCalendarService;
      this.DisplayName = ClientPluginsResources.Timeline_Google_Calendar;
      this.Title = ClientPluginsResources.Timeline_Google_Calendar;
      this.HelpTopic = WebTopics.HelpAddGoogleTimeline;
      this.AuthorizeCommand = new DelegateCommand(this.AuthorizeCommandExecute);
    } // AddGoogleCalendarTimelineViewModel(..)
          
    public DelegateCommand AuthorizeCommand { get; private set; }

    public string Title {
      get {
        return this.title;
      }

      set {
        if (this.title == value) {
          return;
        }

        this.title = value;
        this.PropertyChanged();
      } // set
    } // Title

    public bool ConnectionStatusVisible {
      get {
        return this.connectionStatusVisible;
      }

      set {
        if (this.connectionStatusVisible == value) {
          return;
        }

        this.connectionStatusVisible = value;
        this.PropertyChanged();
        // ConnectionSuccessful is computed rather than stored, so its change is raised here to
        // make bindings re-read it whenever the status area appears or hides.
        this.PropertyChanged(nameof(ConnectionSuccessful));
      } // set
    } // ConnectionStatusVisible

    public Exception Error {
      get {
        return this.error;
      }

      set {
        if (this.error == value) {
          return;
        }

        this.error = value;
        // Each newly assigned error is logged before bindings are notified.
        this.Logger.Error(this.error, null);
        this.PropertyChanged();
      } // set
    } // Error


    public GoogleCalendarListItem[] CalendarList {
      get {
        return this.calendarList;
      }

      set {
        if(this.calendarList == value) {
          return;
        }

        this.calendarList = value;
        this.PropertyChanged();
      } // set
    } // CalendarList

    public bool CalendarListVisible {
      get {
        return this.calendarListVisible;
      }

      set {
        if (this.calendarListVisible == value) {
          return;
        }

        this.calendarListVisible = value;
        this.PropertyChanged();
      } // set
    } // CalendarListVisible

    /// <summary>
    /// This is true in edit mode or once credentials exist, and only while no error is recorded.
    /// </summary>
    public bool ConnectionSuccessful {
      get {
        if (this.State.EditedTimeline != null || this.userCredential != null) {
          return this.Error == null;
        }

        return false;
      } // get
    } // ConnectionSuccessful

    public override async void OnViewLoaded(bool isReloaded) {
      base.OnViewLoaded(isReloaded);
      var isEdit = this.State.EditedTimeline != null;
      if (isEdit) {
        // An empty stored display name falls back to the default Google Calendar title.
        this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? ClientPluginsResources.Timeline_Google_Calendar : this.State.EditedTimeline.DisplayName;
        try {
          await this.TryConnectToGoogleAsync();
        } catch (Exception ex) {
          this.Error = ex;
          this.ConnectionStatusVisible = true;
        }
      }

      // The command is enabled only for a new timeline, because editing reuses the timeline's
      // existing key and its calendar list is loaded above.
      this.AuthorizeCommand.RaiseCanExecuteChanged(!isEdit);
    } // OnViewLoaded(..)

    private async void AuthorizeCommandExecute() {
      try {
        this.IsBusy = true;
        this.IsInProgress = true;
        // The source goes into the field so OnCancel can cancel it, while the local copy supplies
        // the token.
        var cts = this.authorizationInProgress = new CancellationTokenSource();
        await this.AuthorizeGoogleAsync(cts.Token);
      } catch (OperationCanceledException) {
      } catch (Exception ex) {
        // The credential is cleared on failure, so ConnectionSuccessful and AddTimeline treat the
        // page as unauthorized.
        this.userCredential = null;
        this.Error = ex;
      } finally {
        this.IsInProgress = false;
        this.IsBusy = false;
        // Clearing the field makes a later cancel fall through OnCancel without closing.
        this.authorizationInProgress = null;
      }

      try {
        // The list load runs whether authorization succeeded, failed or was cancelled, and any
        // load error is stored for the status area.
        await this.TryConnectToGoogleAsync();
      } catch (Exception ex) {
        this.Error = ex;
      }
      // This is raised explicitly because ConnectionStatusVisible only notifies on a change, and
      // after a second attempt it is already true.
      this.PropertyChanged(nameof(ConnectionSuccessful));
      this.ConnectionStatusVisible = true;
    } // AuthorizeCommandExecute()

    /// <summary>
    /// Authorizes the user and keeps the obtained credentials.
    /// </summary>
    /// <param name="cancellationToken">Token that cancels the authorization.</param>
    /// <returns>Whether credentials were obtained.</returns>
    private async Task<bool> AuthorizeGoogleAsync(CancellationToken cancellationToken) {
      // Credentials are requested under newTimelineKey, the same key GetCalendarList uses for a
      // new timeline.
      this.userCredential = await this.googleCalendarService.GetCredentialsAsync(this.newTimelineKey, cancellationToken);
      return this.userCredential != null;
    } // AuthorizeGoogleAsync(..)

    /// <summary>
    /// Loads the calendar list and shows it.
    /// </summary>
    private async Task TryConnectToGoogleAsync() {
      // if the editor was open with an already existing Google timeline, we select the timeline's calendars with a checkmark:
      var editedGoogleTimeline = (GoogleCalendarTimeline)this.State.EditedTimeline;
      // Casting a null EditedTimeline yields null, so this branch handles a new timeline.
      if (editedGoogleTimeline == null) {
        this.CalendarList = await this.googleCalendarService.GetCalendarList(this.newTimelineKey);
      } else { 
        // An existing timeline lists calendars under its own stored key, not newTimelineKey.
        this.CalendarList = await this.googleCalendarService.GetCalendarList(editedGoogleTimeline.TimelineKey);

        if (editedGoogleTimeline.CalendarsToShow != null) {
          // Only calendars whose Id appears in CalendarsToShow are checked. For example, stored
          // ids a and c with a listed a, b, c check a and c and leave b as it is.
          this.CalendarList.Each(cli => {
            if (editedGoogleTimeline.CalendarsToShow.Contains(cli.Id)) {
              cli.IsChecked = true;
            }
          });
        }
      }

      // The list is shown only after loading returns, because an exception skips this line.
      this.CalendarListVisible = true;
    }

    private bool AddTimeline() {
      // Any earlier status is hidden before validating, and it is shown again only if validation
      // fails below.
      this.ConnectionStatusVisible = false;
      GoogleCalendarTimeline timeline;

      if (this.State.EditedTimeline == null) {
        if (this.userCredential != null) {
          timeline = (GoogleCalendarTimeline) this.timelineFactory.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, "ManicTime/Generic/Group");
          timeline.SourceTypeName = GoogleCalendarLoaderPlugin.SourceTypeName;
          timeline.TimelineKey = this.newTimelineKey;
          timeline.SourceAddress = "";
        } else {
          // A new timeline without credentials is rejected without setting an error, so the page
          // simply stays put.
          return false;
        }
      } else {
        timeline = (GoogleCalendarTimeline) this.State.EditedTimeline;
      }

      timeline.DisplayName = !string.IsNullOrEmpty(this.Title) ? this.Title : ClientPluginsResources.Timeline_Google_Calendar;
      // The refresh interval is always set to ten minutes, which also replaces an edited
      // timeline's existing interval.
      timeline.UpdateInterval = TimeSpan.FromMinutes(10d);

      var checkedCalendarItems = (this.CalendarList ?? new GoogleCalendarListItem[0]).Where(cal => cal.IsChecked).ToArray();
      // At least one calendar must be checked, and none is when the list failed to load; otherwise
      // the error is shown and the wizard stays on this page.
      if (!checkedCalendarItems.Any()) {
        this.Error = new Exception(ClientPluginsResources.Error_Google_Calendar_NoSelection);
        this.ConnectionStatusVisible = true;
        return false;
      }

      timeline.CalendarsToShow = checkedCalendarItems.Select(cal => cal.Id).ToArray();

      if (this.State.EditedTimeline == null) {
        // New timelines go to AddedTimelines and edited ones to UpdatedTimelines, so the caller
        // can tell creation from update.
        this.State.AddedTimelines.Add(timeline);
      } else {
        this.State.UpdatedTimelines.Add(timeline);
      }

      return true;
    } // AddTimeline()

    public override WizardModel<TimelineEditorWizardState> GetNextPage() {
      // The page is the only and last one, so there is no next page.
      return null;
    }

    public override bool IsLastPage => true;

    public override async Task<bool> CanMoveToNextPage() {
      // AddTimeline changes bound properties, so the background task marshals it onto the UI
      // thread with Dispatcher.Invoke and passes its bool back as the answer.
      return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => this.AddTimeline()));
    }

    protected override void OnCancel() {
      // This acts only while authorization is awaited. Otherwise nothing happens here and the base
      // OnCancel is not called.
      if (this.authorizationInProgress != null) {
        this.authorizationInProgress.Cancel();
        this.Close(MessageButtons.Cancel);
      }
    }

  } // class AddGoogleCalendarTimelineViewModel
}

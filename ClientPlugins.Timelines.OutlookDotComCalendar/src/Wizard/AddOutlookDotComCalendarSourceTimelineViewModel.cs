/*
 * Drives the single wizard page that creates or edits a calendar timeline from subscription URLs
 * typed one per line. When editing, OnViewLoaded fills the bound Url, Title and UpdateInterval
 * fields from State.EditedTimeline. On moving forward, CanMoveToNextPage repairs the interval and
 * then calls CreateOrUpdateTimeline. That method builds the calendar list and records the timeline
 * in State.AddedTimelines or State.UpdatedTimelines. A failure shows the connection status and
 * keeps the user on this page, which is the last one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Oblatix.ManicTime.Client.Views;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Core;
using Oblatix.ManicTime.Plugins.Timelines;
using System.ComponentModel;
using Oblatix.ManicTime.Client;
using Oblatix.ManicTime.Shared.Helpers;


namespace ClientPlugins.Timelines.OutlookDotComCalendar.Wizard
{
    public class AddOutlookDotComCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory _timelineFactory;

        private string _url;

        public string Url
        {
            get => _url;
            set
            {
                if (_url == value) return;
                _url = value;
                PropertyChanged("Url");
                OnUpdateNavigation();
                // Editing the URL hides any connection status left by an earlier failed attempt.
                OnUrlChanged();
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                if (_title == value) return;
                _title = value;
                PropertyChanged("Title");
            }
        }

        private string _updateInterval;

        public string UpdateInterval
        {
            get => _updateInterval;
            set
            {
                if (_updateInterval == value) return;
                _updateInterval = value;
                PropertyChanged("UpdateInterval");
            }
        }

        private bool _connectionStatusVisible;

        public bool ConnectionStatusVisible
        {
            get => _connectionStatusVisible;
            set
            {
                if (_connectionStatusVisible == value) return;
                _connectionStatusVisible = value;
                PropertyChanged("ConnectionStatusVisible");
            }
        }

        /// <summary>
        /// Set only in CreateOrUpdateTimeline's catch, and nothing here clears it after a later
        /// success.
        /// </summary>
        private Exception _error;

        public Exception Error
        {
            get => _error;
            set
            {
                if (_error == value) return;
                _error = value;
                PropertyChanged("Error");
            }
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The work is marshalled onto the UI thread because it sets bound properties and reads
            // wizard state, and the task completes with the dispatcher's result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                int interval;
                // An empty value, text such as "abc", or a number too large for int is reset to
                // "60", so int.Parse later receives a parseable string.
                if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out interval))
                {
                    UpdateInterval = "60";
                }

                // Checking for an empty URL first means CreateOrUpdateTimeline never splits a null
                // string.
                if (string.IsNullOrEmpty(Url) || !CreateOrUpdateTimeline())
                {
                    ConnectionStatusVisible = true;
                    return false;
                }
                return true;
            }));
        }

        private void OnUrlChanged()
        {
            if (!ConnectionStatusVisible) return;
            ConnectionStatusVisible = false;
        }

        public AddOutlookDotComCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
        {
            _timelineFactory = timelineFactory;
            DisplayName = Oblatix.ManicTime.Common.Localization.Translation.Current.GetString("ManicTime.Plugin.OutlookDotComCalendar.Name");
            Title = Oblatix.ManicTime.Common.Localization.Translation.Current.GetString("ManicTime.Plugin.OutlookDotComCalendar.Name");
            UpdateInterval = "60";
            HelpTopic = WebTopics.HelpAddOutlookDotComTimeline;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            if (State.EditedTimeline != null)
            {
                // Each URL gets a trailing newline, so two calendars give "a", newline, "b",
                // newline, and the trailing empty entry is dropped by RemoveEmptyEntries when
                // saving.
                Url = ((OutlookDotComCalendarTimeline)State.EditedTimeline).OutlookDotComCalendars.Aggregate("", (s, g) => s + g.URL + Environment.NewLine);
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Oblatix.ManicTime.Common.Localization.Translation.Current.GetString("ManicTime.Plugin.OutlookDotComCalendar.Name") : State.EditedTimeline.DisplayName;
                // The interval is shown in seconds, so 30 minutes appears as "1800".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

            }
        }

        private bool CreateOrUpdateTimeline()
        {
            var urls = Url.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var validatedUrls = urls.Select(u => u.Replace("webcals", "https"));

            // Text made only of newlines yields no entries, and the method returns false without
            // touching the timeline.
            if (validatedUrls.Any())
            {
                try
                {
                    OutlookDotComCalendarTimeline timeline;
                    if (State.EditedTimeline == null)
                    {
                        timeline = (OutlookDotComCalendarTimeline)_timelineFactory.CreateTimeline(OutlookDotComCalendarLoaderPlugin.TimelineTypeName, "ManicTime/Generic/Group");
                        timeline.SourceTypeName = OutlookDotComCalendarLoaderPlugin.SourceTypeName;
                    }
                    else
                    {
                        timeline = (OutlookDotComCalendarTimeline)State.EditedTimeline;
                    }
                    // GetCalendarName runs once per URL, and any exception it throws is caught
                    // below and stored in Error.
                    var calendars = validatedUrls.Select(url => new OutlookDotComCalendar { URL = url, Name = OutlookDotComCalendarImporter.GetCalendarName(url), Color = GetGroupColor(url) }).ToList();
                    timeline.OutlookDotComCalendars = calendars;
                    timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Oblatix.ManicTime.Common.Localization.Translation.Current.GetString("ManicTime.Plugin.OutlookDotComCalendar.Name");
                    // The 1800 fallback applies only to an empty value, which CanMoveToNextPage
                    // has already replaced with "60".
                    timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 1800 : int.Parse(UpdateInterval));
                    timeline.SourceAddress = "";

                    // An edited timeline is changed in place and listed as updated rather than
                    // added.
                    if (State.EditedTimeline == null)
                    {
                        State.AddedTimelines.Add(timeline);
                    }
                    else
                    {
                        State.UpdatedTimelines.Add(timeline);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Returning false after this makes CanMoveToNextPage show the connection
                    // status.
                    Error = ex;
                }
            }
            return false;
        }

        /// <summary>
        /// When editing, a URL that already exists keeps its stored colour, so saving again does
        /// not recolour it, while new URLs get a random colour.
        /// </summary>
        private int GetGroupColor(string url)
        {
            if (State.EditedTimeline != null)
            {
                // A URL stored twice keeps the colour of its first entry.
                var calendar = ((OutlookDotComCalendarTimeline)State.EditedTimeline).OutlookDotComCalendars.FirstOrDefault(o => o.URL == url);
                if (calendar != null)
                {
                    return calendar.Color;
                }
            }

            return RandomColorGenerator.GetRandomColor();
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // No page follows, which matches IsLastPage.
            return null;
        }

        public override bool IsLastPage => true;
    }
}

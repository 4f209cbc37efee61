/*
 * xUnit tests that run the Google Calendar plug-in through the Host. Before each test, the
 * constructor writes the fake account JSON to a temp file and points GOOGLE_CALENDAR_ACCOUNT at
 * it. It also stores a token under "key", the same key that Timeline() gives each timeline it
 * builds. The tests then drive LoadDayView, LoadEach, Search, CalendarEvent.FromGoogleEvent and
 * the wizard page's factory, and compare names, colours, times and errors with the Account data.
 * Environment variables are process-wide, so each construction sets them again, and the wizard
 * test overrides the account path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Util.Store;
using Oblatix.ManicTime.Client.Views;
using Start;
using Xunit;

namespace Tests
{
    public class GoogleCalendarTests
    {
        private const string Type = GoogleCalendarLoaderPlugin.TimelineTypeName;
        /// <summary>
        /// Local midnight with an unspecified Kind, so all-day dates are compared with it as they
        /// stand, while timed events go through Utc().
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        // Work, Home and Broken (whose colour the account lacks) are selected; Holidays is not.
        private const string Account = @"{
            calendarList: { items: [
                { id: 'work', summary: 'Work', colorId: '1', selected: true },
                { id: 'home', summary: 'Home', colorId: '2', selected: true },
                { id: 'holidays', summary: 'Holidays', colorId: '2', selected: false },
                { id: 'broken', summary: 'Broken', colorId: '9', selected: true } ] },
            colors: { calendar: { '1': { foreground: '#1d1d1d' }, '2': { foreground: '#2952a3' } } },
            events: {
                work: { items: [
                    { summary: 'Standup', start: { dateTime: '2026-12-14T09:00:00Z' }, end: { dateTime: '2026-12-14T09:15:00Z' } },
                    { summary: 'Offsite', start: { date: '2026-12-14' }, end: { date: '2026-12-15' } },
                    { summary: 'Review', start: { dateTime: '2026-12-15T14:00:00Z' }, end: { dateTime: '2026-12-15T15:00:00Z' } } ] },
                home: { items: [ { summary: 'Dentist', start: { dateTime: '2026-12-14T17:00:00Z' }, end: { dateTime: '2026-12-14T18:00:00Z' } } ] },
                holidays: { items: [ { summary: 'Holiday', start: { date: '2026-12-14' }, end: { date: '2026-12-15' } } ] } } }";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Host and its own
        /// run of the constructor.
        /// </summary>
        private readonly Host _host = TestHost.Load();

        public GoogleCalendarTests()
        {
            // GetTempFileName creates an empty file, which the next line fills with the Account
            // JSON.
            var account = Path.GetTempFileName();
            File.WriteAllText(account, Account);
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_ACCOUNT", account);
            // PLUGIN_DATA_FOLDER must already be set, or Path.Combine throws on null; true makes
            // FileDataStore use this path as given rather than under the user's application data
            // folder.
            var tokens = new FileDataStore(Path.Combine(Environment.GetEnvironmentVariable("PLUGIN_DATA_FOLDER"), "ClientPlugins.Timelines.GoogleCalendar"), true);
            // The token is issued now and lasts 3600 seconds, so it is still current while the
            // test runs.
            tokens.StoreAsync("key", new TokenResponse { AccessToken = "stored", RefreshToken = "stored", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        }

        private GoogleCalendarTimeline Timeline(params string[] calendars)
        {
            // The cast holds only if the factory registered for Type builds a
            // GoogleCalendarTimeline; the empty settings string leaves it unconfigured until the
            // next lines.
            var timeline = (GoogleCalendarTimeline)_host.CreateTimeline(Type, "");
            timeline.TimelineKey = "key";
            timeline.CalendarsToShow = calendars;
            return timeline;
        }

        private static DateTime Utc(int day, int hour, int minute)
        {
            // Gives the expected local time of a UTC clock time; for example, Utc(14, 9, 0) is
            // 09:00 UTC on 14 December, expressed in the machine's zone.
            return new DateTime(2026, 12, day, hour, minute, 0, DateTimeKind.Utc).ToLocalTime();
        }

        [Fact]
        public void DayViewShowsTheChosenCalendarsEvents()
        {
            // The range covers only the 14th, so Review on the 15th drops out, and Holidays is not
            // among the chosen calendars.
            var activities = _host.LoadDayView(Timeline("work"), Day, Day.AddDays(1));

            Assert.Equal(new[] { "Standup", "Offsite" }, activities.Select(a => a.DisplayName));
            // Colour 0x1d1d1d comes from colorId '1' and its foreground '#1d1d1d', and SourceId is
            // the calendar's id.
            Assert.All(activities, a => Assert.Equal(new object[] { "Work", 0x1d1d1d, "work" }, new object[] { a.Group.DisplayName, a.Group.Color, a.Group.SourceId }));
            Assert.Equal(new[] { Utc(14, 9, 0), Utc(14, 9, 15) }, new[] { activities[0].StartTime, activities[0].EndTime });
            Assert.Equal(new[] { Day, Day.AddDays(1) }, new[] { activities[1].StartTime, activities[1].EndTime });
        }

        [Fact]
        public void FromGoogleEventMakesTimedEventsLocalAndKeepsAllDayDates()
        {
            var timed = CalendarEvent.FromGoogleEvent(new Event { Start = new EventDateTime { DateTime = new DateTime(2026, 12, 14, 9, 0, 0, DateTimeKind.Utc) }, End = new EventDateTime { DateTime = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc) } });
            var allDay = CalendarEvent.FromGoogleEvent(new Event { Start = new EventDateTime { Date = "2026-12-14" }, End = new EventDateTime { Date = "2026-12-15" } });

            Assert.Equal(new object[] { false, Utc(14, 9, 0), Utc(14, 10, 0) }, new object[] { timed.IsAllDay, timed.StartTime, timed.EndTime });
            Assert.Equal(new object[] { true, Day, Day.AddDays(1) }, new object[] { allDay.IsAllDay, allDay.StartTime, allDay.EndTime });
        }

        [Fact]
        public void AllDayEventPassesOnlyWhenItSpansTheWholeRange()
        {
            // A two-hour window inside the 14th lies within Offsite's one day, so Offsite is
            // listed; a window from the 14th to the 16th is wider than Offsite, so it is left out.
            Assert.Contains("Offsite", _host.LoadDayView(Timeline("work"), Day.AddHours(10), Day.AddHours(12)).Select(a => a.DisplayName));
            Assert.DoesNotContain("Offsite", _host.LoadDayView(Timeline("work"), Day, Day.AddDays(2)).Select(a => a.DisplayName));
        }

        [Fact]
        public void CalendarThatTheAccountDoesNotSelectIsSkipped()
        {
            // Holidays is chosen here, but the account marks it selected: false, so only Home's
            // Dentist remains.
            Assert.Equal(new[] { "Dentist" }, _host.LoadDayView(Timeline("home", "holidays"), Day, Day.AddDays(1)).Select(a => a.DisplayName));
        }

        [Fact]
        public void FailingTimelineIsReportedAndTheNextStillLoads()
        {
            // Broken has colorId '9', which the colours lack. Reading reports[0] as Broken relies
            // on the loader calling back in timeline order, since LoadEach stores reports in
            // callback order.
            var reports = _host.LoadEach(new[] { Timeline("broken"), Timeline("home") }, Day, Day.AddDays(1));

            Assert.Null(reports[0].Item2);
            Assert.NotNull(reports[0].Item3);
            Assert.Equal("Dentist", reports[1].Item2.Activities.Single().DisplayName);
            Assert.Null(reports[1].Item3);
        }

        [Fact]
        public void WizardPageOpenedOnATimelineShowsAnUnreachableAccountsError()
        {
            // A fresh GUID file name that does not exist makes reading the account fail with
            // FileNotFoundException.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_ACCOUNT", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
            var page = (AddGoogleCalendarTimelineViewModel)_host.SourceTypes.AddTimelineViewModelFactories[Type]();
            page.State = new TimelineEditorWizardState { EditedTimeline = Timeline("work") };

            page.OnViewLoaded(false);

            // The page finishes its check after OnViewLoaded returns, so this polls for up to ten
            // seconds; on timeout SpinUntil gives false and the assertion fails.
            Assert.True(SpinWait.SpinUntil(() => page.ConnectionStatusVisible, 10000));
            Assert.IsType<FileNotFoundException>(page.Error);
            Assert.False(page.ConnectionSuccessful);
        }

        [Fact]
        public void SearchIncludesTheLastDay()
        {
            // Search turns Day+1 into the day number of the 15th and includes that day, so Review
            // is found; the all-day Offsite is not expected here.
            Assert.Equal(new[] { "Standup", "Review" }, _host.Search(Timeline("work"), Day, Day.AddDays(1)).Select(a => a.DisplayName));
        }
    }
}

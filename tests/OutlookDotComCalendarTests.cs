/*
 * xUnit tests that run the Outlook.com calendar plug-in through the Host against a LoopbackServer
 * that serves the Feeds text by path. Timeline() builds one timeline with one calendar per URL,
 * named and coloured by its position. The tests check how the day view shapes and clips events,
 * that a failing feed is reported for its own timeline only, that search includes its last day,
 * how the wizard page fills from an edited timeline, and how a calendar's name is read from its
 * Atom feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.OutlookDotComCalendar;
using ClientPlugins.Timelines.OutlookDotComCalendar.Wizard;
using Oblatix.ManicTime.Client.Views;
using Start;
using Xunit;

namespace Tests
{
    public class OutlookDotComCalendarTests
    {
        private const string Type = OutlookDotComCalendarLoaderPlugin.TimelineTypeName;
        private static readonly DateTime Day = new DateTime(2026, 12, 14);

        private readonly Host _host = TestHost.Load();

        /// <summary>
        /// work.ics holds Sync with a location and categories, a VTODO named Report that no test
        /// expects to see, Late crossing midnight, and Next on the 15th. home.ics holds a
        /// VALUE=DATE all-day Birthday, and home.xml gives the Atom title Family.
        /// </summary>
        private static readonly Dictionary<string, string> Feeds = new Dictionary<string, string>
        {
            ["/work.ics"] = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nSUMMARY:Sync\r\nLOCATION:Room 2\r\nCATEGORIES:A,B\r\nDTSTART:20261214T090000\r\nDTEND:20261214T093000\r\nEND:VEVENT\r\n"
                + "BEGIN:VTODO\r\nSUMMARY:Report\r\nDTSTART:20261214T120000\r\nEND:VTODO\r\n"
                + "BEGIN:VEVENT\r\nSUMMARY:Late\r\nDTSTART:20261214T230000\r\nDTEND:20261215T010000\r\nEND:VEVENT\r\n"
                + "BEGIN:VEVENT\r\nSUMMARY:Next\r\nDTSTART:20261215T100000\r\nDTEND:20261215T110000\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n",
            ["/home.ics"] = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nSUMMARY:Birthday\r\nDTSTART;VALUE=DATE:20261214\r\nDTEND;VALUE=DATE:20261215\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n",
            ["/home.xml"] = "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Family</title><id>home</id></feed>",
        };

        private OutlookDotComCalendarTimeline Timeline(params string[] urls)
        {
            var timeline = (OutlookDotComCalendarTimeline)_host.CreateTimeline(Type, "");
            // Position i sets name and colour: the first URL is "Calendar 0" with 0x3366cc, the
            // second "Calendar 1" with 0x3366cd.
            timeline.OutlookDotComCalendars = urls.Select((url, i) => new OutlookDotComCalendar { Name = "Calendar " + i, Color = 0x3366cc + i, URL = url }).ToList();
            return timeline;
        }

        [Fact]
        public void DayViewShowsEachFeedsEventsAsTheImporterShapesThem()
        {
            using (var server = new LoopbackServer(Feeds))
            {
                // The window runs from 08:00 on the 14th to midnight, so Next falls outside and
                // Birthday is clipped to 08:00.
                var activities = _host.LoadDayView(Timeline(server.Url + "work.ics", server.Url + "home.ics"), Day.AddHours(8), Day.AddDays(1));

                // The expected names are the summary, then the location in parentheses, then the
                // categories joined by ", " in brackets. AdditionalData keeps the bare summary.
                Assert.Equal(new[] { "Sync (Room 2) [A, B]", "Late", "Birthday" }, activities.Select(a => a.DisplayName));
                Assert.Equal(new object[] { "Calendar 0", 0x3366cc, server.Url + "work.ics" }, new object[] { activities[0].Group.DisplayName, activities[0].Group.Color, activities[0].Group.SourceId });
                Assert.Equal("Calendar 1", activities[2].Group.DisplayName);
                Assert.Equal("Sync", activities[0].AdditionalData);
                Assert.Equal(new[] { Day.AddHours(9), Day.AddHours(9.5) }, new[] { activities[0].StartTime, activities[0].EndTime });
                // Late runs until 01:00 on the 15th but is cut at the window's end, midnight.
                Assert.Equal(new[] { Day.AddHours(23), Day.AddDays(1) }, new[] { activities[1].StartTime, activities[1].EndTime });
                // The all-day Birthday is clipped to both ends of the window and is expected
                // inactive, while the timed Sync is active.
                Assert.Equal(new object[] { Day.AddHours(8), Day.AddDays(1), false }, new object[] { activities[2].StartTime, activities[2].EndTime, activities[2].IsActive });
                Assert.True(activities[0].IsActive);
            }
        }

        [Fact]
        public void UnreadableFeedIsReportedAndTheNextTimelineStillLoads()
        {
            using (var server = new LoopbackServer(Feeds))
            {
                // missing.ics is not among the Feeds, so the first timeline is expected to come
                // back with a null result and an exception, and home.ics still loads.
                var reports = _host.LoadEach(new[] { Timeline(server.Url + "missing.ics"), Timeline(server.Url + "home.ics") }, Day, Day.AddDays(1));

                Assert.Null(reports[0].Item2);
                Assert.NotNull(reports[0].Item3);
                Assert.Equal("Birthday", reports[1].Item2.Activities.Single().DisplayName);
                Assert.Null(reports[1].Item3);
            }
        }

        [Fact]
        public void SearchIncludesTheLastDay()
        {
            using (var server = new LoopbackServer(Feeds))
            {
                var activities = _host.Search(Timeline(server.Url + "work.ics"), Day, Day.AddDays(1));

                Assert.Equal(new[] { "Sync (Room 2) [A, B]", "Late", "Next" }, activities.Select(a => a.DisplayName));
                // Unlike the day view, search leaves Late's end unclipped at 01:00 on the 15th.
                // Next is found because the 15th is the last day searched.
                Assert.Equal(Day.AddDays(1).AddHours(1), activities[1].EndTime);
            }
        }

        [Fact]
        public void WizardPageOpenedOnATimelineShowsItsLinksTitleAndInterval()
        {
            var timeline = Timeline("https://example.com/a.ics", "https://example.com/b.ics");
            timeline.DisplayName = "Team";
            timeline.UpdateInterval = TimeSpan.FromMinutes(15);
            var page = (AddOutlookDotComCalendarSourceTimelineViewModel)_host.SourceTypes.AddTimelineViewModelFactories[Type]();
            page.State = new TimelineEditorWizardState { EditedTimeline = timeline };

            page.OnViewLoaded(false);

            // Each link is followed by a newline, the last one included.
            Assert.Equal("https://example.com/a.ics" + Environment.NewLine + "https://example.com/b.ics" + Environment.NewLine, page.Url);
            Assert.Equal("Team", page.Title);
            // Fifteen minutes is shown as 900 seconds.
            Assert.Equal("900", page.UpdateInterval);
        }

        [Fact]
        public void CalendarNameIsTheTitleOfTheLinksAtomFeed()
        {
            using (var server = new LoopbackServer(Feeds))
                Assert.Equal("Family", OutlookDotComCalendarImporter.GetCalendarName(server.Url + "home.ics"));
        }
    }
}

/*
 * Loads the plug-ins into a new Host, catching the load report in a StringWriter, and checks that
 * the Google and Outlook.com calendar plug-ins each register a timeline type with its factories,
 * plus day-view loaders, activity fetchers and view-model factories, all under one key.
 */
using System.IO;
using System.Linq;
using Start;
using Xunit;

namespace Tests
{
    public class PluginLoadingTests
    {
        [Fact]
        public void LoadingRegistersBothPlugins()
        {
            var host = new Host();
            var report = new StringWriter();
            host.LoadPlugins(report);

            // Single throws when a name has no timeline type or more than one, so a missing or
            // doubled registration fails here before the dictionary lookups.
            foreach (var name in new[] { "ManicTime/GoogleCalendar", "ManicTime/OutlookDotComCalendar" })
            {
                Assert.True(host.TimelineTypes.TimelineTypes.Single(t => t.Name == name).AllowMultipleInstances);
                Assert.True(host.TimelineTypes.TimelineFactories.ContainsKey(name));
                Assert.True(host.TimelineTypes.TimelineEntityFactories.ContainsKey(name));
                Assert.True(host.SourceTypes.DayViewLoaders.ContainsKey(name));
                Assert.True(host.SourceTypes.ActivityFetchers.ContainsKey(name));
                Assert.True(host.SourceTypes.AddTimelineViewModelFactories.ContainsKey(name));
            }
            // Names are sorted before comparing, so the order in which the plug-ins registered
            // does not matter.
            Assert.Equal(new[] { "Google Calendar", "Outlook.com Calendar" }, host.SourceTypes.SourceTypes.Select(s => s.DisplayName).OrderBy(n => n));
            Assert.Equal(new[] { "Google Calendar", "Outlook.com Calendar" }, host.TimelineTypes.TimelineTypes.Select(t => t.GetDefaultDisplayName()).OrderBy(n => n));
            Assert.DoesNotContain(host.SourceTypes.SourceTypes, s => s.Description.StartsWith("ManicTime."));
            Assert.Contains("GoogleCalendarLoaderPlugin (ClientPlugins.Timelines.GoogleCalendar)", report.ToString());
            Assert.Contains("OutlookDotComCalendarLoaderPlugin (ClientPlugins.Timelines.OutlookDotComCalendar)", report.ToString());
        }
    }
}

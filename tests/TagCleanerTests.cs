/*
 * Checks that the tag cleaner removes unused tags and tag lists only some time after a committed
 * change. Each test seeds the host, commits a change, pumps the dispatcher and reads what the tag
 * store still holds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Oblatix.ManicTime.Common.ActivityTimelines;
using Oblatix.ManicTime.Common.ActivityTimelines.GroupLists;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.GroupLists;
using Oblatix.ManicTime.Plugins.Timelines;
using Start;
using TagPlugins.LocalTagTimeline;
using Xunit;

namespace Tests
{
    public class TagCleanerTests
    {
        private readonly Host _host = new Host();
        /// <summary>
        /// Shared empty array for the commit arguments a test leaves unused.
        /// </summary>
        private static readonly Activity[] None = new Activity[0];

        public TagCleanerTests()
        {
            // The results below show Meeting keeps Daily and Work alive, Workout keeps Gym, and
            // Archive keeps Stale and through it Old.
            _host.LoadTags(new[] { "tag Work", "tag Gym", "tag Old", "list Daily Work", "list Stale Old", "activity Meeting Daily", "activity Workout Gym", "activity Archive Stale" });
        }

        private string[] Left()
        {
            return _host.TagStore.Groups.Select(g => g.DisplayName).Concat(_host.TagStore.GroupLists.Select(l => l.DisplayName)).ToArray();
        }

        private static void Run(double seconds)
        {
            Host.RunDispatcher(() => true, TimeSpan.FromSeconds(seconds));
        }

        [Fact]
        public void CommittedChangeRemovesUnusedTagsAndListsAfterTheDelay()
        {
            _host.DeleteActivities(new[] { "Archive", "Workout" });

            // At two seconds nothing is gone yet; by three and a half the lists and tags of both
            // deleted activities are, while Meeting still holds Work and Daily.
            Run(2);
            Assert.Equal(new[] { "Work", "Gym", "Old", "Daily", "Stale" }, Left());
            Run(1.5);
            Assert.Equal(new[] { "Work", "Daily" }, Left());
        }

        [Fact]
        public void ChangeOnAnotherTimelineStartsNothing()
        {
            var other = new Activity { Timeline = new Timeline(null, "Other", null, null) { TimelineId = 2 } };
            _host.TagStore.CommitActivities(new[] { other }, None, None, None);

            Run(3.5);
            // Zero checks means the cleaner never ran, because the only change sat on timeline 2.
            Assert.Equal(0, _host.TagStore.CleanupChecks);
        }

        [Fact]
        public void OldValuesOfAnActivityMovedOffTheTagTimelineStartIt()
        {
            var archive = _host.TagStore.Activities.Single(a => a.DisplayName == "Archive");
            var moved = new Activity { Timeline = new Timeline(null, "Other", null, null) { TimelineId = 2 }, DisplayName = "Archive" };
            // Archive's old value on the tag timeline starts cleaning, which drops Stale and Old
            // but keeps Gym, since Workout still exists.
            _host.TagStore.CommitActivities(None, new[] { moved }, None, new[] { archive });

            Run(3.5);
            Assert.Equal(new[] { "Work", "Gym", "Daily" }, Left());
        }

        [Fact]
        public void ChangeWhileCleaningRunsCleansOnceMore()
        {
            var groupLists = new CommittingGroupListRepository(_host.TagStore);
            _host.Services.RegisterInstance<IGroupListRepository>(groupLists);
            _host.Services.Build<TagCleaner>();
            _host.TagStore.CommitGroupLists();

            var watch = Stopwatch.StartNew();
            // Waits until the repository has been asked twice, capped at ten seconds; the
            // six-second bound expects two cleaning delays in a row.
            Host.RunDispatcher(() => groupLists.Calls == 2 || watch.Elapsed.TotalSeconds > 10, TimeSpan.Zero);
            Assert.Equal(2, groupLists.Calls);
            Assert.True(watch.Elapsed.TotalSeconds > 6);
        }

        /// <summary>
        /// Commits a tag while the first cleaning asks for the unused tag lists.
        /// </summary>
        private class CommittingGroupListRepository : IGroupListRepository
        {
            private readonly LocalTimelineStore _store;

            public CommittingGroupListRepository(LocalTimelineStore store)
            {
                _store = store;
            }

            public int Calls { get; private set; }

            public GroupList[] GetUnusedToDelete(int timelineId)
            {
                // Calls++ == 0 holds only on the first call, so the tag commit happens during the
                // first cleaning alone.
                if (Calls++ == 0)
                    _store.CommitGroups();
                return ((IGroupListRepository)_store).GetUnusedToDelete(timelineId);
            }

            public void Delete(GroupList[] groupLists)
            {
                _store.Delete(groupLists);
            }
        }
    }
}

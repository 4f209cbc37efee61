/*
 * Deletes the group lists and groups that the repositories report as unused on the local
 * "ManicTime/Tags" timeline, and batches the triggers through a 3-second restartable delay. Group
 * list and group commits always restart the delay. Activity commits restart it only when at least
 * one affected activity lies on the tag timeline. On the tick the timer stops and the cleanup runs
 * on a worker task. While that task runs, new triggers only set a pending flag, and the flag
 * restarts the delay once after the task finishes or fails.
 */
namespace TagPlugins.LocalTagTimeline
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Oblatix.ManicTime.Common;
    using Oblatix.ManicTime.Common.ActivityTimelines.Activities;
    using Oblatix.ManicTime.Common.ActivityTimelines.Groups;
    using Oblatix.ManicTime.Common.ActivityTimelines.GroupLists;
    using Oblatix.ManicTime.Common.ActivityTimelines.Timelines;
    using Oblatix.ManicTime.Plugins.Activities;
    using Oblatix.ManicTime.Plugins.GroupLists;
    using Oblatix.ManicTime.Plugins.Groups;
    using Oblatix.ManicTime.Plugins.Timelines;
    using Oblatix.ManicTime.Shared.Logging;

    public class TagCleaner
    {
        private readonly ITimelineRepository _timelineRepository;
        private readonly IGroupListRepository _groupListRepository;
        private readonly IGroupRepository _groupRepository;
        private readonly DispatcherTimer _delayTimer;
        private bool _isCleaning;
        private bool _isPending;

        private Timeline _tagTimeline;

        /// <summary>
        /// Looked up on first use and cached, including when first reached from CleanTags on the
        /// worker task.
        /// </summary>
        public Timeline TagTimeline => _tagTimeline ?? (_tagTimeline = _timelineRepository.GetLocalTimeline("ManicTime/Tags"));

        public TagCleaner(IGroupListRepository groupListRepository, IGroupRepository groupRepository, ITimelineRepository timelineRepository, IEventHub eventHub)
        {
            _timelineRepository = timelineRepository;
            _groupListRepository = groupListRepository;
            _groupRepository = groupRepository;
            // Ticks arrive on the dispatcher of the thread that constructs this object, so each
            // cleanup starts on that dispatcher.
            _delayTimer = new DispatcherTimer
                          {
                              Interval = TimeSpan.FromMilliseconds(3000)
                          };
            _delayTimer.Tick += _delayTimer_Tick;
            eventHub.Subscribe<ActivityUpdateCommitedEvent>(OnActivityUpdateCommited);
            eventHub.Subscribe<GroupUpdateCommitedEvent>(OnGroupUpdateCommited);
            eventHub.Subscribe<GroupListUpdateCommitedEvent>(OnGroupListUpdateCommited);
        }

        private void OnGroupListUpdateCommited(GroupListUpdateCommitedEvent subject)
        {
            StartOrResetDelayOnCleaningJob();
        }

        private void OnGroupUpdateCommited(GroupUpdateCommitedEvent subject)
        {
            StartOrResetDelayOnCleaningJob();
        }

        private void OnActivityUpdateCommited(ActivityUpdateCommitedEvent subject)
        {
            var updates = new List<Activity>();
            updates.AddRange(subject.Created);
            updates.AddRange(subject.Updated);
            updates.AddRange(subject.Deleted);
            // Old values are included so that an activity moved off the tag timeline still
            // triggers a cleanup.
            updates.AddRange(subject.UpdatedOldValues);
            if (updates.Any(a => a.Timeline.TimelineId == TagTimeline.TimelineId))
            {
                StartOrResetDelayOnCleaningJob();
            }
        }

        /// <summary>
        /// Async void has no awaiting caller, so failures from CleanTags are caught and logged here
        /// rather than escaping.
        /// </summary>
        private async void CleanTagsAsync()
        {
            // Set on the dispatcher before the worker starts, so every change from the tick on is
            // marked pending.
            _isCleaning = true;
            try
            {
                await Task.Factory.StartNew(CleanTags);
            }
            catch (Exception x)
            {
                ApplicationLog.WriteError(x);
            }
            finally
            {
                // A change seen during the run restarts the delay exactly once, however many
                // changes arrived.
                _isCleaning = false;
                if (_isPending)
                {
                    _isPending = false;
                    StartOrResetDelayOnCleaningJob();
                }
            }
        }

        /// <summary>
        /// Each call pushes the cleanup back; commits at 0 s, 2 s and 4 s produce a single cleanup
        /// at about 7 s.
        /// </summary>
        private void StartOrResetDelayOnCleaningJob()
        {
            if (_isCleaning)
            {
                _isPending = true;
                return;
            }

            // Stopping an enabled timer before starting it restarts the full 3-second countdown.
            if (_delayTimer.IsEnabled)
            {
                _delayTimer.Stop();
            }

            _delayTimer.Start();
        }

        private void _delayTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each started delay fire at most one cleanup.
            _delayTimer.Stop();
            CleanTagsAsync();
        }

        private void CleanTags()
        {
            // Delete is called only when the repository returns at least one unused item.
            var groupListToDelete = _groupListRepository.GetUnusedToDelete(TagTimeline.TimelineId);
            if (groupListToDelete.Any())
            {
                _groupListRepository.Delete(groupListToDelete);
            }

            var groupsToDelete = _groupRepository.GetUnusedToDelete(TagTimeline.TimelineId);
            if (groupsToDelete.Any())
            {
                _groupRepository.Delete(groupsToDelete);
            }
        }
    }
}

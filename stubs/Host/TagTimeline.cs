// Stand-in for the host application's local tag timeline: its repositories, kept in memory, and
// the events that committing its activities, tags (groups) and tag lists (group lists) publishes.
using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Common.ActivityTimelines.Activities;
using Oblatix.ManicTime.Common.ActivityTimelines.GroupLists;
using Oblatix.ManicTime.Common.ActivityTimelines.Groups;
using Oblatix.ManicTime.Common.ActivityTimelines.Timelines;
using Oblatix.ManicTime.Plugins.Activities;
using Oblatix.ManicTime.Plugins.GroupLists;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;

namespace Oblatix.ManicTime.Common.ActivityTimelines.Activities
{
    public class ActivityUpdateCommitedEvent
    {
        public ActivityUpdateCommitedEvent(Activity[] created, Activity[] updated, Activity[] deleted, Activity[] updatedOldValues)
        {
            Created = created;
            Updated = updated;
            Deleted = deleted;
            UpdatedOldValues = updatedOldValues;
        }

        public Activity[] Created { get; }
        public Activity[] Updated { get; }
        public Activity[] Deleted { get; }
        public Activity[] UpdatedOldValues { get; }
    }
}

namespace Oblatix.ManicTime.Common.ActivityTimelines.Groups
{
    public class GroupUpdateCommitedEvent
    {
    }

    public interface IGroupRepository
    {
        Group[] GetUnusedToDelete(int timelineId);
        void Delete(Group[] groups);
    }
}

namespace Oblatix.ManicTime.Common.ActivityTimelines.GroupLists
{
    public class GroupListUpdateCommitedEvent
    {
    }

    public interface IGroupListRepository
    {
        GroupList[] GetUnusedToDelete(int timelineId);
        void Delete(GroupList[] groupLists);
    }
}

namespace Oblatix.ManicTime.Common.ActivityTimelines.Timelines
{
    public interface ITimelineRepository
    {
        Timeline GetLocalTimeline(string typeName);
    }
}

namespace Oblatix.ManicTime.Common.ActivityTimelines
{
    /// <summary>
    /// A timeline's tags and tag lists are unused when no activity of that timeline has them; a tag
    /// is used while a used tag list holds it.
    /// </summary>
    public class LocalTimelineStore : ITimelineRepository, IGroupRepository, IGroupListRepository
    {
        private readonly EventHub _eventHub;

        public LocalTimelineStore(EventHub eventHub)
        {
            _eventHub = eventHub;
        }

        public List<Timeline> Timelines { get; } = new List<Timeline>();
        public List<Group> Groups { get; } = new List<Group>();
        public List<GroupList> GroupLists { get; } = new List<GroupList>();
        public List<Activity> Activities { get; } = new List<Activity>();

        /// <summary>
        /// How often the unused tags were asked for.
        /// </summary>
        public int CleanupChecks { get; private set; }

        public Timeline GetLocalTimeline(string typeName)
        {
            lock (this)
                return Timelines.FirstOrDefault(t => t.TypeName == typeName);
        }

        GroupList[] IGroupListRepository.GetUnusedToDelete(int timelineId)
        {
            lock (this)
                return GroupLists.Where(l => l.Timeline.TimelineId == timelineId && !ActivitiesOf(timelineId).Any(a => a.GroupList == l)).ToArray();
        }

        Group[] IGroupRepository.GetUnusedToDelete(int timelineId)
        {
            lock (this)
            {
                CleanupChecks++;
                return Groups.Where(g => g.Timeline.TimelineId == timelineId && !ActivitiesOf(timelineId).Any(a => a.Group == g || a.GroupList != null && a.GroupList.Groups.Contains(g))).ToArray();
            }
        }

        public void Delete(GroupList[] groupLists)
        {
            lock (this)
                GroupLists.RemoveAll(groupLists.Contains);
        }

        public void Delete(Group[] groups)
        {
            lock (this)
                Groups.RemoveAll(groups.Contains);
        }

        public void CommitActivities(Activity[] created, Activity[] updated, Activity[] deleted, Activity[] updatedOldValues)
        {
            lock (this)
            {
                Activities.RemoveAll(a => deleted.Contains(a) || updatedOldValues.Contains(a));
                Activities.AddRange(created.Concat(updated).Where(a => !Activities.Contains(a)).ToArray());
            }
            _eventHub.Publish(new ActivityUpdateCommitedEvent(created, updated, deleted, updatedOldValues));
        }

        public void CommitGroups(params Group[] groups)
        {
            lock (this)
                Groups.AddRange(groups.Where(g => !Groups.Contains(g)).ToArray());
            _eventHub.Publish(new GroupUpdateCommitedEvent());
        }

        public void CommitGroupLists(params GroupList[] groupLists)
        {
            lock (this)
                GroupLists.AddRange(groupLists.Where(l => !GroupLists.Contains(l)).ToArray());
            _eventHub.Publish(new GroupListUpdateCommitedEvent());
        }

        private IEnumerable<Activity> ActivitiesOf(int timelineId)
        {
            return Activities.Where(a => a.Timeline.TimelineId == timelineId);
        }
    }
}

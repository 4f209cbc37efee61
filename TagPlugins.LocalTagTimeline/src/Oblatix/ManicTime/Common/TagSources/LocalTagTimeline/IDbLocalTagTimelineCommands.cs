/*
 * Declares database command factories that read a timeline's current timestamp and its distinct
 * tags with notes.
 */
namespace Oblatix.ManicTime.Common.TagSources.LocalTagTimeline
{
    using System.Data;

    public interface IDbLocalTagTimelineCommands
    {
        IDbCommand CreateGetCurrentTimestamp(int timelineId);

        IDbCommand CreateGetDistinctTagsWithNotes(int timelineId);
    }
}

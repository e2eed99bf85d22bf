/*
 * Gives a queue record's state: NotStarted is 0, and InProcess is 1.
 */
namespace TabletDirector.Models.Enums
{
    public enum QueueRecordState
    {
        NotStarted,
        InProcess
    }
}

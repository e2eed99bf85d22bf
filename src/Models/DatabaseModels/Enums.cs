/*
 * Defines purchase-order detail, queue and unit-of-measure values. The explicit numbers fix each
 * member's stored integer.
 */
namespace TabletDirector.Models.DatabaseModels
{
    public enum PoDetailStatus
    {
        Available = 0,
        Partial = 1,
        Received = 2,
        Complete = 3,
    }

    public enum QueueOperation
    {
        CycleCount = 0,
        Replenishment = 1,
    }

    public enum QueueRecordState
    {
        NotStarted = 0,
        InProcess = 1
    }

    public enum QueueStatus
    {
        Available = 0,
        Assigned = 1,
        /// <summary>
        /// Complete is 3, so no QueueStatus member holds 2.
        /// </summary>
        Complete = 3,
        Hold = 4,
    }

    public enum UOM
    {
        Each = 0,
        Case = 1,
    }
}

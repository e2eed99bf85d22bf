/*
 * Names queued work kinds: CycleCount is 0, and Replenishment is 1.
 */
using System.Web;

namespace TabletDirector.Models.Enums
{
    public enum QueueOperation
    {
        CycleCount,
        Replenishment
    }
}

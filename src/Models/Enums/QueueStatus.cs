/*
 * Gives queue states with Complete set to 3, so no member has the value 2.
 */
using System.Web;

namespace TabletDirector.Models.Enums
{
    public enum QueueStatus
    {
        Available,
        Assigned,
        Complete = 3
    }
}

/*
 * Chooses the pick ordering: PickSequence is 0, and PrioritySequence is 1.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum PickDisplayMethod
    {
        PickSequence,
        PrioritySequence
    }
}

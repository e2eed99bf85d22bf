/*
 * Gives PO header states from Available (0) to Complete (3), in declaration order.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum PoHeaderStatus
    {
        Available,
        InProcess,
        Received,
        Complete
    }
}

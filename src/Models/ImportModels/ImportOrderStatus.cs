/*
 * Gives import order states. Hold is 3, matching OrderStatus.Hold.
 */
using System.Web;

namespace TabletDirector.Models.ImportModels
{
    public enum ImportOrderStatus
    {
        Available,
        InProcess,
        Complete,
        Hold = 3
    }
}

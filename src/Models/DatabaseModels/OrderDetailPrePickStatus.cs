/*
 * Tracks an order line's pre-pick progress, running from NotNeeded (0) to Complete (3).
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum OrderDetailPrePickStatus
    {
        NotNeeded,
        Required,
        InProcess,
        Complete
    }
}

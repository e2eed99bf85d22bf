/*
 * Gives PO line receipt progress: Pending 0, Received 1, Putaway 2.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum PoDetailReceiptStatus
    {
        Pending,
        Received,
        Putaway
    }
}

/*
 * Gives order line verify results: Unverified 0, Incorrect 1, Verified 2.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum OrderDetailVerifyStatus
    {
        Unverified,
        Incorrect,
        Verified
    }
}

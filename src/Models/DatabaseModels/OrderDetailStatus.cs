/*
 * Gives order line states. Open, New and Unfulfilled share Available's value 0, so they compare
 * equal to it.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum OrderDetailStatus
    {
        Available,
        InProcess,
        Complete,
        Packed,
        Open = Available,
        New = Available,
        Unfulfilled = Available
    }
}

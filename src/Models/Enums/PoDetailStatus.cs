/*
 * Gives PO line states, with Partial (1) falling between Available and Received.
 */
namespace TabletDirector.Models.Enums
{
    public enum PoDetailStatus
    {
        Available,
        Partial,
        Received,
        Complete
    }
}

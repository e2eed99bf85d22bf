/*
 * Gives ten colour slots. C1 is 0 and C10 is 9, one below each name's digit.
 */
namespace TabletDirector.Models.Enums
{
    public enum PresentationColor
    {
        C1,
        C2,
        C3,
        C4,
        C5,
        C6,
        C7,
        C8,
        C9,
        C10
    }
}

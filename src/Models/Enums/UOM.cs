/*
 * Gives units of measure: Each 0, Case 1, Zone 2.
 */
namespace TabletDirector.Models.Enums
{
    public enum UOM
    {
        Each,
        Case,
        Zone
    }
}

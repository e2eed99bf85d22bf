/*
 * Separates general printers (0) from ZPL printers (1).
 */
namespace TabletDirector.Models.Enums
{
    public enum PrinterType
    {
        General,
        ZPL
    }
}

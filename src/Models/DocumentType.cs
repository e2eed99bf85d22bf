/*
 * Lists the output formats a document can take, with fixed numeric values.
 */
namespace TabletDirector.Models
{
    public enum DocumentType
    {
        ZPL = 0,
        DOC = 1,
        PDF = 2
    }
}

/*
 * Lists document formats: ZPL 0, DOC 1, PDF 2, TXT 3, HTML 4.
 */
namespace TabletDirector.Models.Enums
{
    public enum DocumentType
    {
        ZPL,
        DOC,
        PDF,
        TXT,
        HTML
    }
}

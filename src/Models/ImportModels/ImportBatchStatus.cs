/*
 * Available is 0 and Hold is 3, and no member has 1 or 2.
 */
namespace TabletDirector.Models.ImportModels
{
    public enum ImportBatchStatus
    {
        Available,
        Hold = 3
    }
}

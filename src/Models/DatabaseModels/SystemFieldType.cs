/*
 * Lot is 1 and StagingArea is 2, so the default value 0 names no member.
 */
namespace TabletDirector.Models.DatabaseModels
{
    public enum SystemFieldType
    {
        Lot = 1,
        StagingArea
    }
}

/*
 * Location type enum whose only member, Undefined, is -1, not zero.
 */
namespace TabletDirector.Models.Enums
{
    public enum LocType
    {
        Undefined = -1
    }
}

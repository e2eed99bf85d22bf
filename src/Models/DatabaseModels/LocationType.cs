/*
 * Names location roles from Pick (0) to Hold (5); inserting a member would renumber the ones after
 * it.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum LocationType
    {
        Pick,
        PrePick,
        Ship,
        Receive,
        Reserve,
        Hold
    }
}

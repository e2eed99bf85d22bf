/*
 * Gives import location types, with the same order and values as LocationType.
 */
using System.Web;

namespace TabletDirector.Models.ImportModels
{
    public enum ImportLocationType
    {
        Pick,
        PrePick,
        Ship,
        Receive,
        Reserve,
        Hold
    }
}

/*
 * Separates pick zones (0) from putaway zones (1).
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum ZoneType
    {
        Pick,
        Putaway
    }
}

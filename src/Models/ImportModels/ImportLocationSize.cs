/*
 * Gives import location sizes, with the same order and values as LocationSize.
 */
using System.Web;

namespace TabletDirector.Models.ImportModels
{
    public enum ImportLocationSize
    {
        S1,
        S2
    }
}

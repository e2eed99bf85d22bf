/*
 * Names location sizes S1 and S2, which take the values 0 and 1 in declaration order.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum LocationSize
    {
        S1,
        S2
    }
}

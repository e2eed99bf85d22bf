/*
 * Gives order states with Hold at 3. Ready and Unassigned share Available's value 0.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum OrderStatus
    {
        Available,
        InProcess,
        Complete,
        Hold,
        Ready = Available,
        Unassigned = Available
    }
}

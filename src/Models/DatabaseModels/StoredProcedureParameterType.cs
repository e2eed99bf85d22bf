/*
 * Tags a stored procedure parameter's type: string, int, decimal or DateTime, valued 0 to 3.
 */
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum StoredProcedureParameterType
    {
        Param_String,
        Param_Int,
        Param_Decimal,
        Param_DateTime
    }
}

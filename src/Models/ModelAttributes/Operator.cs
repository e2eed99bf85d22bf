/*
 * Lists comparison operators for a rule, from EqualTo (0) to NotRegExMatch (7). The last two test
 * against a regular expression.
 */
using System.Web;

namespace TabletDirector.Models.ModelAttributes
{
    public enum Operator
    {
        EqualTo,
        NotEqualTo,
        GreaterThan,
        LessThan,
        GreaterThanOrEqualTo,
        LessThanOrEqualTo,
        RegExMatch,
        NotRegExMatch
    }
}

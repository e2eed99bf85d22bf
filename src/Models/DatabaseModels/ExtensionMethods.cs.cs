/*
 * Converts units of measure between the enum and two-letter codes, so EA and CS round-trip through
 * ToUOMString and StringToUom.
 */
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.DatabaseModels
{
    public static class UOMExtentions
    {
       
        public static string ToUOMString(this Enums.UOM me)
        {
            switch (me)
            {
                case Enums.UOM.Each:
                    return "EA";
                case Enums.UOM.Case:
                    return "CS";
                default:
                    // An undefined value falls back to its own enum text, such as a bare number.
                    return me.ToString();
            }
        }

        public static string ToString(this QueueStatus me)
        {
            return me.ToString();
        }

        public static Enums.UOM StringToUom(string uom)
        {
            // Upper-casing lets "ea" and "Ea" match; a null argument throws here.
            uom = uom.ToUpper();

            switch (uom)
            {
                case "EA":
                    return Enums.UOM.Each;
                case "CS":
                    return Enums.UOM.Case;
                default:
                    // Any other code, empty included, becomes Each instead of failing.
                    return Enums.UOM.Each;
            }
        }
    }

}

/*
 * Names four location layouts, from three parts to five.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace TabletDirector.Models.DatabaseModels
{
    public enum LocationConfiguration
    {
        /// <summary>
        /// As the first member, its underlying value is zero.
        /// </summary>
        Row_Bay_Tier,
        Row_Bay_Tier_Slot,
        Aisle_Row_Bay_Tier,
        Aisle_Row_Bay_Tier_Slot,
    }
}

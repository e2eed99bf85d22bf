/*
 * Defines the two printer kinds, each labelled through its Display attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace TabletDirector.Models.DatabaseModels
{
    public enum PrinterType
    {
        /// <summary>
        /// Explicit values keep each member's integer fixed even if members are reordered.
        /// </summary>
        [Display(Name="General")]
        General = 0,
        [Display(Name="ZPL")]
        ZPL = 1
    }
}

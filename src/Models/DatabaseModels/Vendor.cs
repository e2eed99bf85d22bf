/*
 * Holds a vendor's name, five regular expressions kept as text for cart, lot, date, item and
 * location, and the orders, POs and groups linked to it. Only VendorName is marked Required, so
 * any pattern may be null; the Display names set the form labels.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A vendor; its regular expressions extract the item and location from a scan.
    /// </summary>
    public class Vendor
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "Vendor Name")]
        public string VendorName { get; set; }

        /// <summary>
        /// Stored as a pattern string; nothing in this type compiles or checks it.
        /// </summary>
        [Display(Name = "Cart RegEx")]
        public string CartRegex { get; set; }

        [Display(Name = "Lot RegEx")]
        public string LotRegex { get; set; }

        [Display(Name = "Date RegEx")]
        public string DateRegex { get; set; }

        [Display(Name = "Item RegEx")]
        public string ItemRegex { get; set; }

        [Display(Name = "Location RegEx")]
        public string LocationRegex { get; set; }

        public virtual ICollection<OrderHeader> OrderHeaders { get; set; }

        public virtual ICollection<PoHeader> PoHeaders { get; set; }

        public virtual ICollection<Group> Groups { get; set; }
    }
}

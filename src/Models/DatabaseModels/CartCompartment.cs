/*
 * Defines one compartment of a cart type by row, column and sequence, and links to the orders
 * placed in it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TabletDirector.Models.DatabaseModels
{
    public class CartCompartment
    {
        public int Id { get; set; }

        [Display(Name = "Compartment Name")]
        public string CompartmentName { get; set; }

        /// <summary>
        /// Row and column are 1-based: validation rejects 0 and negatives.
        /// </summary>
        [Range(1, int.MaxValue)]
        [Display(Name = "Row Index")]
        public int RowIdx { get; set; }

        [Range(1, int.MaxValue)]
        [Display(Name = "Column Index")]
        public int ColIdx { get; set; }

        [Display(Name = "Cart Type")]
        public int CartTypeId { get; set; }
        public virtual CartType CartType { get; set; }

        [Display(Name = "Sequence")]
        public int Sequence { get; set; }

        /// <summary>
        /// CustomName is computed rather than stored: cart type Tote with compartment A1 gives
        /// "Tote - A1". CartType must be loaded, or reading this throws NullReferenceException.
        /// </summary>
        [NotMapped]
        public string CustomName => CartType.Name + " - " + CompartmentName;


        public virtual ICollection<OrderHeader> OrderHeaders { get; set; }
    }
}

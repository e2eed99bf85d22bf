/*
 * Names a kind of cart and holds its compartments, plus the carts and orders that use it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TabletDirector.Models.DatabaseModels
{
    public class CartType
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string Description { get; set; }

        /// <summary>
        /// Rows and Cols are not stored, so on a loaded object they stay null unless code sets
        /// them.
        /// </summary>
        [NotMapped]
        public int? Rows { get; set; }

        [NotMapped]
        public int? Cols { get; set; }

        public virtual ICollection<CartCompartment> CartCompartments { get; set; }

        public virtual ICollection<OrderHeader> OrderHeaders { get; set; }

        public virtual ICollection<Cart> Carts { get; set; }
    }
}

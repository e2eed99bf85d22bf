/*
 * Represents a cart with a label and staging location, linked to cart types, order details and PO
 * receipts.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace TabletDirector.Models.DatabaseModels
{
    public class Cart
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public string StagingLocation { get; set; }

        /// <summary>
        /// OrderDetail refers to Cart twice, as CurrentCart and PreviousCart, so InverseProperty
        /// says which reference each collection follows; without it the two relations can't be told
        /// apart.
        /// </summary>
        [InverseProperty("CurrentCart")]
        public virtual ICollection<OrderDetail> CurrentCartOrderDetails { get; set; }

        [InverseProperty("PreviousCart")]
        public virtual ICollection<OrderDetail> PreviousCartOrderDetails { get; set; }

        [InverseProperty("ReceivedCart")]
        public virtual ICollection<PoDetailReceipt> PoDetailReceipts { get; set; }

        public virtual ICollection<CartType> CartTypes { get; set; }
    }
}

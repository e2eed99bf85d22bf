/*
 * Records one receipt against a PO line, with lot, serial and production date details and the
 * putaways made from it. The cart key and the location key are both nullable, so the type itself
 * does not force either one to be set.
 */
using System;
using System.Collections.Generic;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A quantity received against a PO line, to a cart or a location, and its putaways.
    /// </summary>
    public class PoDetailReceipt
    {
        public int Id { get; set; }

        public int PoDetailId { get; set; }
        public virtual PoDetail PoDetail { get; set; }

        public PoDetailReceiptStatus Status { get; set; }

        public int ReceivedQuantity { get; set; }

        public Enums.UOM UOM { get; set; }

        public string LotNumber { get; set; }

        public string SerialNumber { get; set; }

        public DateTime ReceivedDateTime { get; set; }

        /// <summary>
        /// Null when no production date was given for the receipt.
        /// </summary>
        public DateTime? ProductionDateTime { get; set; }

        public int? ReceivedCartId { get; set; }
        public virtual Cart ReceivedCart { get; set; }

        public int? ReceivedLocationId { get; set; }
        public virtual Location ReceivedLocation { get; set; }

        public virtual ICollection<Putaway> Putaways { get; set; }
    }
}

/*
 * One order line to verify: the line and order, cart label, item details and aliases, lot and
 * serial flags, a verify status, pick quantity, the lot numbers picked with quantities, and notes.
 */
using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.ServiceModels
{
    public class SmVerifyLine
    {
        public int OrderDetailId { get; set; }
        public string OrderNumber { get; set; }
        public string CartLabel { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public bool ItemRequiresLot { get; set; }
        public bool ItemRequiresSerial { get; set; }
        /// <summary>
        /// Typed with the OrderDetailVerifyStatus enum from the database models, while
        /// SmVerifyComplete reports status back as a plain int.
        /// </summary>
        public OrderDetailVerifyStatus Status { get; set; }
        public int PickQuantity { get; set; }
        public List<string> ItemAliases { get; set; }
        public List<SmVerifyLot> LotNumbers { get; set; }
        public string Notes { get; set; }
    }
}

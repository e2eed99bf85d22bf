/*
 * A service-side row for one restock suggestion, flattening item, location and zone details
 * together with demand counts.
 */
namespace TabletDirector.Models.ServiceModels
{
    /// <summary>
    /// One suggested restock: an item, the location to fill and the open demand behind it.
    /// </summary>
    public class RestockLocation
    {
        public string ItemNumber { get; set; }
        public int ItemMasterId { get; set; }
        public string ItemDescription { get; set; }
        public int LocationId { get; set; }
        public string LocationDisplay { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// Location size and type come as plain ints, not enums.
        /// </summary>
        public int LocationSize { get; set; }
        public int LocationType { get; set; }
        /// <summary>
        /// Quantity and CaseQuantity are decimals while the demand counts below are ints;
        /// CaseQuantity may be null.
        /// </summary>
        public decimal Quantity { get; set; }
        public string Zone { get; set; }
        public int ZoneId { get; set; }
        public string PutawayZone { get; set; }
        public string ImageUrl { get; set; }
        public int PickSequence { get; set; }
        public int QtyNotComplete { get; set; }
        public int Allocated { get; set; }
        public int NotAllocated { get; set; }
        public int UnknownAllocated { get; set; }
        public bool IsHomeLocation { get; set; }
        public bool IsDedicatedLocation { get; set; }
        public decimal? CaseQuantity { get; set; }
        /// <summary>
        /// The unit is kept as text, not as the Enums.UOM type.
        /// </summary>
        public string UOM { get; set; }
        public int RecordId { get; set; }
    }
}

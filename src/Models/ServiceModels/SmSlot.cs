/*
 * One slot of an item at a location: location id, names and type, the item's id, number,
 * description and image, home and dedicated flags, creation date, quantity and unit, putaway
 * sequence, zone and putaway zone.
 */
using System;

namespace TabletDirector.Models.ServiceModels
{
    public class SmSlot
    {
        public int LocationId { get; set; }
        public string Location { get; set; }
        public string LocationDisplay { get; set; }
        public int ItemMasterId { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public bool IsHomeLocation { get; set; }
        public bool IsDedicated { get; set; }
        /// <summary>
        /// DateCreated is nullable, so a slot may carry no creation date.
        /// </summary>
        public DateTime? DateCreated { get; set; }
        public decimal Quantity { get; set; }
        public int LocationType { get; set; }
        public int PutawaySequence { get; set; }
        public string UOM { get; set; }
        public string Zone { get; set; }
        public string PutawayZone { get; set; }
    }
}

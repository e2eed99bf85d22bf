/*
 * Slotting details for one location and item: the location and item strings, the item's UPC and
 * image, zone restrictions, flags for required production date and attributes, and the candidate
 * slots.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmSlotHeader
    {
        public string Location { get; set; }
        public string Item { get; set; }
        public string ItemUPC { get; set; }
        public string ImageUrl { get; set; }
        public List<string> ZoneRestrictions { get; set; }
        public bool ItemRequiresProductionDate { get; set; }
        public bool ItemRequiresAttributes { get; set; }
        public List<SmSlot> Slots { get; set; }
    }
}

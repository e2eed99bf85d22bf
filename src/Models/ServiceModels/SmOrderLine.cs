/*
 * One order line as handed to a device: its id, the item's number, description, image and aliases,
 * units, where to pick it (location, display name, type, zone), requested and return quantities,
 * and flags for picked, lot, serial and pre-pick, plus notes and a colour number.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmOrderLine
    {
        public int OrderDetailId { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemImageUrl { get; set; }
        /// <summary>
        /// Two separate strings carry units here, ItemUnitOfMeasure and UOM, unlike the UOM enum
        /// used by the batch and cycle-count models.
        /// </summary>
        public string ItemUnitOfMeasure { get; set; }
        public string UOM { get; set; }
        public string Location { get; set; }
        public string LocationDisplay { get; set; }
        public int LocationType { get; set; }
        public string Zone { get; set; }
        public int RequestedQuantity { get; set; }
        /// <summary>
        /// ReturnQuantity is a decimal while RequestedQuantity is an int, so a fractional return
        /// fits but a fractional request does not.
        /// </summary>
        public decimal ReturnQuantity { get; set; }
        public bool IsPicked { get; set; }
        public bool ItemRequiresLot { get; set; }
        public bool ItemRequiresSerial { get; set; }
        public IEnumerable<string> ItemAliases { get; set; }
        public bool IsPrePick { get; set; }
        public string Notes { get; set; }
        public int Color { get; set; }
    }
}

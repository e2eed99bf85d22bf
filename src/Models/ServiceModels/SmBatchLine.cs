/*
 * Carries one line of a batch pick: where to pick it (location ids, names, type and zone), which
 * item (ids, number, description, image, aliases, lot and serial flags), the total and return
 * quantities in one unit of measure, a picked flag, a grid size, and the cart compartments that
 * share the line.
 */
using System.Collections.Generic;
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ServiceModels
{
    public class SmBatchLine
    {
        /// <summary>
        /// Both lists start empty, so callers can add aliases and compartments without a null
        /// check; a caller or serializer that assigns null to either property removes that
        /// guarantee.
        /// </summary>
        public SmBatchLine()
        {
            ItemAliases = new List<string>();
            Compartments = new List<SmBatchLineCompartment>();
        }

        public int OrderDetailId { get; set; }
        public int PickLocationId { get; set; }
        public int ItemMasterId { get; set; }
        public string Location { get; set; }
        public string LocationDisplay { get; set; }
        public int LocationType { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemImageUrl { get; set; }
        public string Zone { get; set; }
        public string Notes { get; set; }
        public bool ItemRequiresLot { get; set; }
        public bool ItemRequiresSerial { get; set; }
        public UOM UnitOfMeasure { get; set; }
        public int TotalQuantity { get; set; }
        public int ReturnQuantity { get; set; }
        public bool IsPicked { get; set; }
        public int Rows { get; set; }
        public int Cols { get; set; }
        public List<string> ItemAliases { get; set; }
        public List<SmBatchLineCompartment> Compartments { get; set; }
    }
}

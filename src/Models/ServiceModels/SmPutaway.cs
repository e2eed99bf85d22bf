/*
 * One received quantity waiting for putaway: the receipt id, Po number, item details and aliases,
 * lot and serial, received and back-ordered quantities with a unit, the source location or cart,
 * the receive time, the home location and putaway zone each with a sequence, and a production-date
 * flag.
 */
using System;
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmPutaway
    {
        public int PoDetailReceiptId { get; set; }
        public string PoNumber { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public string LotNumber { get; set; }
        public string SerialNumber { get; set; }
        public int ReceivedQuantity { get; set; }
        public string UOM { get; set; }
        public string FromLocationOrCart { get; set; }
        public IEnumerable<string> ItemAliases { get; set; }
        /// <summary>
        /// DateTime is a value type, so a record built without this value holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime ReceivedDateTime { get; set; }
        public int BackOrderedQuantity { get; set; }
        public string HomeLocation { get; set; }
        public int HomeLocationSequence { get; set; }
        public string PutawayZone { get; set; }
        public int PutawayZoneSequence { get; set; }
        public bool ItemRequiresProductionDate { get; set; }
    }
}

/*
 * One pick to record: the order line, user, quantity and cart label, overflow and clear-location
 * flags, an optional override location id, and the lot and serial numbers picked.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmPick
    {
        public int OrderDetailId { get; set; }
        public int UserId { get; set; }
        public int Quantity { get; set; }
        public string CartLabel { get; set; }
        public bool HasOverflow { get; set; }
        public bool ClearLocation { get; set; }
        public int? OverrideLocationId { get; set; }
        public List<SmPickLotSerial> LotSerials { get; set; }
    }
}

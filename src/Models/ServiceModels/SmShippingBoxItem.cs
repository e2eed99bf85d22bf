/*
 * One item line in a shipping box: id, item number and description, a detail note, quantity with
 * its unit, cube and weight totals, lot and serial numbers, and a short flag.
 */
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ServiceModels
{
    public class SmShippingBoxItem
    {
        public int ShippingBoxItemId { get; set; }
        public string ItemNumber { get; set; }
        public string DetailNote { get; set; }
        public string ItemDescription { get; set; }
        public int Quantity { get; set; }
        public UOM UOM { get; set; }
        public decimal TotalCube { get; set; }
        public decimal TotalWeight { get; set; }
        public string LotNumber { get; set; }
        public string SerialNumber { get; set; }
        public bool IsShort { get; set; }
    }
}

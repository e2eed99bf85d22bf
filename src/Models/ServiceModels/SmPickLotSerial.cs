/*
 * Quantity picked for one pair of lot number and serial number.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmPickLotSerial
    {
        public string LotNumber { get; set; }
        public string SerialNumber { get; set; }
        public int Quantity { get; set; }
    }
}

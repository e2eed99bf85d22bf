/*
 * Summary of one order on a cart for verification: order id and number, cart label, compartment
 * sequence and name, line and quantity totals, ship method and country.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmVerifyOrder
    {
        public int OrderHeaderId { get; set; }
        public string OrderNumber { get; set; }
        public string CartLabel { get; set; }
        public int CompartmentSequence { get; set; }
        public string CompartmentName { get; set; }
        public int TotalLines { get; set; }
        public int TotalQuantity { get; set; }
        public string ShipMethod { get; set; }
        public string Country { get; set; }
    }
}

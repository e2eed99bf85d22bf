/*
 * One row of a cart-type assignment list: order id, number and sequence, customer, country, ship
 * method, zone, line and quantity totals, total cube and an optional create time.
 */
using System;

namespace TabletDirector.Models.ViewModels
{
    public class ViewCartTypeAssign
    {
        public int OrderHeaderId { get; set; }
        public string OrderNumber { get; set; }
        public int Sequence { get; set; }
        public string Customer { get; set; }
        public string Country { get; set; }
        public string ShipMethod { get; set; }
        public string Zone { get; set; }
        public int LineCount { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalCube { get; set; }
        public DateTime? CreateDateTime { get; set; }
    }
}

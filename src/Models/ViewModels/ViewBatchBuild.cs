/*
 * One row of a batch-build list: order id, number and sequence, its cart type id and name,
 * customer, country, ship method, vendor, stop and zone, line and quantity totals, total cube,
 * order status and an optional create time.
 */
using System;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.ViewModels
{
    public class ViewBatchBuild
    {
        public int OrderHeaderId { get; set; }
        public string OrderNumber { get; set; }
        public int Sequence { get; set; }
        public int CartTypeId { get; set; }
        public string CartTypeName { get; set; }
        public string CustomerName { get; set; }
        public string Country { get; set; }
        public string ShipMethod { get; set; }
        public string VendorName { get; set; }
        public string StopNumber { get; set; }
        public string Zone { get; set; }
        public int LineCount { get; set; }
        public int TotalQuantity { get; set; }
        public decimal TotalCube { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime? CreateDateTime { get; set; }
    }
}

/*
 * Order header as handed to a device: order number, customer, stop and notes, five custom values
 * with five matching label strings, Pro and Bol numbers and ship method, an integer sequence, the
 * order lines, and the carts that cannot be used.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmOrder
    {
        public string OrderNumber { get; set; }
        public string CustomerName { get; set; }
        public string StopNumber { get; set; }
        public string OrderNotes { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public string CustomField5 { get; set; }
        public string CustomFieldLabel1 { get; set; }
        public string CustomFieldLabel2 { get; set; }
        public string CustomFieldLabel3 { get; set; }
        public string CustomFieldLabel4 { get; set; }
        public string CustomFieldLabel5 { get; set; }
        public string ProNumber { get; set; }
        public string BolNumber { get; set; }
        public string ShipMethod { get; set; }
        public int Sequence { get; set; }
        public List<SmOrderLine> OrderLines { get; set; }
        /// <summary>
        /// Carts are listed by label strings, not by id, so a consumer matches them against cart
        /// labels.
        /// </summary>
        public List<string> UnavailableCarts { get; set; }
    }
}

/*
 * A flat service record for one order and its item, carrying order-level fields, five custom
 * fields with their labels, and the item with its aliases and image URL. CustomField5 is a
 * nullable date while its label is text, and UOM is a plain string here rather than the Enums.UOM
 * type the database models use.
 */
using System;
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class ChaosOrder
    {
        public int OrderId { get; set; }
        public string OrderNumber { get; set; }
        public int Qty { get; set; }
        public int RequestedQty { get; set; }
        public string BolNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public string CustomFieldLabel1 { get; set; }
        public string CustomFieldLabel2 { get; set; }
        public string CustomFieldLabel3 { get; set; }
        public string CustomFieldLabel4 { get; set; }
        public string CustomFieldLabel5 { get; set; }
        public string ProNumber { get; set; }
        public string ShipMethod { get; set; }
        public string OrderNumberBarcode { get; set; }
        public string StopNumber { get; set; }
        public int Sequence { get; set; }
        public string UOM { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        /// <summary>
        /// Null unless set, since the type has no constructor.
        /// </summary>
        public List<ChaosItemAlias> ItemAliases { get; set; }
        public string ItemImageUrl { get; set; }
        public string OrderNotes { get; set; }
    }
}

/*
 * One history log row ready for display: id, a type and parent type, two date-time strings, order,
 * batch and Po or Bol references, the item, two locations and two quantities with a unit, user and
 * device, lot, serial, box and cart labels, five custom values, notes, attributes and status.
 */
namespace TabletDirector.Models.ViewModels
{
    public class HistoryLogDisplay
    {
        public int Id { get; set; }
        public string Type1 { get; set; }
        public string ParentType1 { get; set; }
        /// <summary>
        /// Both date-time fields are strings, so values arrive already formatted and sort as text,
        /// not as dates.
        /// </summary>
        public string RecordDateTime { get; set; }
        public string DateTime { get; set; }
        public string OrderNumber { get; set; }
        public string Batch { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string Location1 { get; set; }
        public string Location2 { get; set; }
        /// <summary>
        /// Quantities are strings as well, so no arithmetic or numeric sorting is possible on them
        /// here.
        /// </summary>
        public string Qty1 { get; set; }
        public string Qty2 { get; set; }
        public string UOM { get; set; }
        public string User { get; set; }
        public string Device { get; set; }
        public string Lot { get; set; }
        public string Serial { get; set; }
        public string BoxLabel { get; set; }
        public string PoNumber { get; set; }
        public string BolNumber { get; set; }
        public string CartLabel { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public string CustomField5 { get; set; }
        public string Notes { get; set; }
        public string Attributes { get; set; }
        public string Status { get; set; }
    }
}

/*
 * One line of a PO sent for import: the expected quantity with its unit, plus the item's number,
 * description, lot, serial and production-date requirements and an optional case quantity, all
 * carried inline.
 */
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.ImportModels
{
    public class ImportPoDetail
    {
        public int LineNumber { get; set; }
        public string ExternalId { get; set; }
        public int ExpectedQuantity { get; set; }
        public UOM ExpectedQuantityUOM { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public bool ItemRequireLotNumber { get; set; }
        public bool ItemRequireSerialNumber { get; set; }
        public bool ItemRequiresProductionDate { get; set; }
        public int? ItemCaseQuantity { get; set; }
    }
}

/*
 * Carries one item's display data as plain settable properties with no logic or validation, so
 * unset strings are null and numeric fields start at zero. Nothing ties related fields together,
 * so keeping them consistent is left to whoever fills them in.
 */
namespace TabletDirector.Controllers
{
    public class ItemMasterDisplay
    {
        public bool Selected { get; set; }
        public int Id { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        /// <summary>
        /// Weight and cube are decimal, so fractional values are kept exactly.
        /// </summary>
        public decimal ItemWeight { get; set; }
        public decimal ItemCube { get; set; }
        public string ItemUrl { get; set; }
        public int MasterQty { get; set; }
        public string Department { get; set; }
        public string UOM { get; set; }
        public int BackOrderedQty { get; set; }
        /// <summary>
        /// RequireLot through Restock are strings, not bool, so any text or null can be stored in
        /// them.
        /// </summary>
        public string RequireLot { get; set; }
        public string RequireSerial { get; set; }
        public string HasAttributes { get; set; }
        public string RequireProdDate { get; set; }
        public string Restock { get; set; }
        public int MaxQtyToSlot { get; set; }
        public int RestockQty { get; set; }
        public int CaseQty { get; set; }
        public int MinQty { get; set; }
        /// <summary>
        /// These M-suffixed quantities are separate values, and no link to MinQty or RestockQty is
        /// enforced here.
        /// </summary>
        public int MinQtyM { get; set; }
        public int RestockQtyM { get; set; }
        public string HomeLocation { get; set; }
        public string PutAwayZone { get; set; }
        /// <summary>
        /// Each of these four fields holds one string that this type never parses.
        /// </summary>
        public string Aliases { get; set; }
        public string Locations { get; set; }
        public string Attributes { get; set; }
        public string Zones { get; set; }
        public string ReplenishZone { get; set; }
        public string MasterItem { get; set; }
        public int Value { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
    }
}

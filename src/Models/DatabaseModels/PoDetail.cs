/*
 * One purchase order line; the PoHeaderId and ItemMasterId keys pair with their navigation
 * properties by Entity Framework naming, and the receipts recorded against the line hang off
 * PoDetailReceipts.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.DatabaseModels
{
    public class PoDetail
    {
        public int Id { get; set; }

        public int PoHeaderId { get; set; }
        public virtual PoHeader PoHeader { get; set; }

        public int LineNumber { get; set; }

        public string HostId { get; set; }

        public int ItemMasterId { get; set; }
        public virtual ItemMaster ItemMaster { get; set; }

        public int ExpectedQuantity { get; set; }

        public Enums.UOM UOM { get; set; }

        public virtual ICollection<PoDetailReceipt> PoDetailReceipts { get; set; }
    }
}

using System;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A picked order line kept after its order was deleted.
    /// </summary>
    public class OrderArchive
    {
        public int Id { get; set; }

        public string OrderNumber { get; set; }

        public int LineNumber { get; set; }

        public string ItemNumber { get; set; }

        public string LotNumber { get; set; }

        public int QuantityPicked { get; set; }

        public string PickedBy { get; set; }

        public string VerifiedBy { get; set; }

        public DateTime? CreateDateTime { get; set; }
    }
}

using System;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// One pick against an order line, with the batch, cart and user it was picked by.
    /// </summary>
    public class OrderDetailPick
    {
        public int Id { get; set; }

        public int OrderDetailId { get; set; }
        public virtual OrderDetail OrderDetail { get; set; }

        public int Quantity { get; set; }

        public Enums.UOM UOM { get; set; }

        public DateTime PickedDateTime { get; set; }

        public string BatchName { get; set; }

        public string CartLabel { get; set; }

        public string CartTypeName { get; set; }

        public bool PackComplete { get; set; }

        public int? UserId { get; set; }
        public virtual User User { get; set; }
    }
}

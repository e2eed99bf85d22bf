using System.Collections.Generic;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A box packed for an order. Device holds the key of the device packing it, User the user name.
    /// </summary>
    public class ShippingBox
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public int BoxNumber { get; set; }

        public ShippingBoxStatus Status { get; set; }

        public string User { get; set; }

        public string Device { get; set; }

        public int OrderHeaderId { get; set; }
        public virtual OrderHeader OrderHeader { get; set; }

        public int? UpdatedByDeviceId { get; set; }
        public virtual Device UpdatedByDevice { get; set; }

        public virtual ICollection<ShippingBoxItem> ShippingBoxItems { get; set; }
    }
}

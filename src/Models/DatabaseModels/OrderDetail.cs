using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// One order line. It refers to locations twice (home and pick location) and to carts twice
    /// (current and previous cart).
    /// </summary>
    public class OrderDetail
    {
        public int Id { get; set; }

        public int OrderHeaderId { get; set; }
        public virtual OrderHeader OrderHeader { get; set; }

        [Display(Name = "Line Number")]
        public int LineNumber { get; set; }

        public int Sequence { get; set; }

        public int ItemMasterId { get; set; }
        public virtual ItemMaster ItemMaster { get; set; }

        public int Quantity { get; set; }

        public Enums.UOM UnitOfMeasure { get; set; }

        public int QtyOrdered { get; set; }

        public int PickRequired { get; set; }

        public string HostId { get; set; }

        public string Notes { get; set; }

        public int PresentationPriority { get; set; }

        public int Color { get; set; }

        public OrderDetailStatus Status { get; set; }

        public OrderDetailPrePickStatus PrePickStatus { get; set; }

        public OrderDetailVerifyStatus VerifyStatus { get; set; }

        public bool PickActive { get; set; }

        public bool HasOverflow { get; set; }

        public bool Printed { get; set; }

        public int? DeviceId { get; set; }
        public virtual Device Device { get; set; }

        public int? CurrentCartId { get; set; }
        public virtual Cart CurrentCart { get; set; }

        public int? PreviousCartId { get; set; }
        public virtual Cart PreviousCart { get; set; }

        public int? HomeLocationId { get; set; }
        public virtual Location HomeLocation { get; set; }

        public int? PickLocationId { get; set; }
        public virtual Location PickLocation { get; set; }

        public int? VerifiedUserId { get; set; }
        public virtual User VerifiedUser { get; set; }

        [NotMapped]
        public decimal CubeTotal => Quantity * ItemMaster.ItemCube;

        [NotMapped]
        public decimal WeightTotal => Quantity * ItemMaster.ItemWeight;

        public virtual ICollection<OrderDetailPick> OrderDetailPicks { get; set; }

        public virtual ICollection<OrderDetailLotSerial> OrderDetailLotSerials { get; set; }

        public virtual ICollection<OrderDetailTag> OrderDetailTags { get; set; }

        public virtual ICollection<ShippingBoxItem> ShippingBoxItems { get; set; }

        public virtual ICollection<ShippingBox> ShippingBoxes { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// An order with its customer, shipping and batching details; lines are in OrderDetails.
    /// </summary>
    public class OrderHeader
    {
        public int Id { get; set; }

        /// <summary>
        /// Validation rejects a null or empty order number.
        /// </summary>
        [Required]
        [Display(Name = "Order Number")]
        public string OrderNumber { get; set; }

        [Display(Name = "Status")]
        public OrderStatus OrderStatus { get; set; }

        public OrderPickMethod OrderPickMethod { get; set; }

        public int Sequence { get; set; }

        public string Notes { get; set; }

        public string Barcode { get; set; }

        public string ExternalId { get; set; }

        public string SystemDefinedField { get; set; }

        public string ECommerceShop { get; set; }

        public string PickZoneName { get; set; }

        public string ShipMethod { get; set; }

        public DateTime? ShipDateTime { get; set; }

        public string CustomerNumber { get; set; }

        public string CustomerName { get; set; }

        public string CustomerAddress { get; set; }

        public string CustomerCity { get; set; }

        public string CustomerState { get; set; }

        public string CustomerZip { get; set; }

        public string CustomerCountry { get; set; }

        public string StopNumber { get; set; }

        public string ProNumber { get; set; }

        public string BOLNumber { get; set; }

        public bool IsVerified { get; set; }

        public bool IsPacked { get; set; }

        public bool OrderLock { get; set; }

        public bool ChaosVerify { get; set; }

        public bool CanConvertToEaches { get; set; }

        public bool UseLIFO { get; set; }

        /// <summary>
        /// These timestamps are nullable, so readers must allow for an order that never reached
        /// that state.
        /// </summary>
        public DateTime? CreateDateTime { get; set; }

        public DateTime? InProcessDateTime { get; set; }

        public DateTime? CompletedDateTime { get; set; }

        public string CustomField1 { get; set; }

        public string CustomField2 { get; set; }

        public string CustomField3 { get; set; }

        public string CustomField4 { get; set; }

        /// <summary>
        /// Unlike fields 1 to 4, this one is a date; SmOrder carries it as a string, so it needs
        /// formatting when copied there.
        /// </summary>
        public DateTime? CustomField5 { get; set; }

        /// <summary>
        /// Zone, area, vendor, batch, cart type and compartment are all optional links; a null id
        /// leaves the order unattached to that entity.
        /// </summary>
        public int? ZoneId { get; set; }
        /// <summary>
        /// Virtual so Entity Framework can lazy-load the navigation through a proxy.
        /// </summary>
        public virtual Zone Zone { get; set; }

        public int? AreaId { get; set; }
        public virtual Area Area { get; set; }

        public int? VendorId { get; set; }
        public virtual Vendor Vendor { get; set; }

        public int? BatchId { get; set; }
        public virtual Batch Batch { get; set; }

        public int? CartTypeId { get; set; }
        public virtual CartType CartType { get; set; }

        /// <summary>
        /// SmBatchOrderAssignment pairs an order header id with a compartment id of this kind.
        /// </summary>
        public int? CartCompartmentId { get; set; }
        public virtual CartCompartment CartCompartment { get; set; }

        public virtual ICollection<OrderDetail> OrderDetails { get; set; }

        public virtual ICollection<ShippingBox> ShippingBoxes { get; set; }
    }
}

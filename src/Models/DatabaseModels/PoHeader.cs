/*
 * Holds a purchase order's identifying numbers, status, creation time and optional vendor and
 * device, with its lines in PoDetails. PoNumber is the only field marked Required, and the Display
 * names label the two numbers in forms built from the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A purchase order to receive. DeviceId is set while a device holds the PO.
    /// </summary>
    public class PoHeader
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "PO Number")]
        public string PoNumber { get; set; }

        [Display(Name = "BOL Number")]
        public string BolNumber { get; set; }

        public string HostId { get; set; }

        public PoHeaderStatus Status { get; set; }

        public DateTime? CreateDateTime { get; set; }

        public int? VendorId { get; set; }
        public virtual Vendor Vendor { get; set; }

        /// <summary>
        /// Nullable, so a PO held by no device stores no key here.
        /// </summary>
        public int? DeviceId { get; set; }
        public virtual Device Device { get; set; }

        public virtual ICollection<PoDetail> PoDetails { get; set; }
    }
}

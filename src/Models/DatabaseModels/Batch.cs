/*
 * Describes a named batch of orders, with OrderHeaders listing its orders, that may carry a pick
 * zone, an allocation area and a cart. The constructor starts each new batch as Available, at
 * sequence 0, stamped with the current UTC time.
 */
using DataAnnotationsExtensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class Batch
    {
        public Batch()
        {
            Status = BatchStatus.Available;
            Sequence = 0;
            CreateDateTime = DateTime.UtcNow;
        }

        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        public BatchStatus Status { get; set; }

        [Integer(ErrorMessage = "Sequence must be an integer")]
        public int Sequence { get; set; }

        [Display(Name = "Create Date Time")]
        public DateTime CreateDateTime { get; set; }

        [Display(Name = "Notes")]
        public string Notes { get; set; }

        /// <summary>
        /// ZoneId, AreaId and CartId are nullable, so a batch may have no zone, area or cart; the
        /// matching navigation is then null.
        /// </summary>
        [Display(Name = "Batch Pick Zone")]
        public int? ZoneId { get; set; }
        public virtual Zone Zone { get; set; }

        [Display(Name = "Allocation Area")]
        public int? AreaId { get; set; }
        public virtual Area Area { get; set; }

        public bool BatchLock { get; set; }

        [Display(Name = "Cart Picked To")]
        public int? CartId { get; set; }
        public virtual Cart Cart { get; set; }

        public virtual ICollection<OrderHeader> OrderHeaders { get; set; }
    }
}

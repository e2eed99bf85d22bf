/*
 * Tracks the quantity of one item at one location, with the previous quantity, an optional user
 * and create and update times.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TabletDirector.Models.DatabaseModels
{
    public class Inventory
    {
        /// <summary>
        /// The two timestamps come from separate UtcNow reads, so they may differ by a few ticks,
        /// and this class never moves UpdatedDateTime on later changes.
        /// </summary>
        public Inventory()
        {
            CreateDateTime = DateTime.UtcNow;
            UpdatedDateTime = DateTime.UtcNow;
        }

        public int Id { get; set; }

        public int Quantity { get; set; }

        public int OldQuantity { get; set; }

        /// <summary>
        /// AllocatedQuantity is not stored, so every new or loaded object starts at 0 until code
        /// fills it in.
        /// </summary>
        [NotMapped]
        public int AllocatedQuantity { get; set; }

        [Display(Name = "Create Time")]
        public DateTime CreateDateTime { get; set; }

        [Display(Name = "Updated Time")]
        public DateTime UpdatedDateTime { get; set; }

        [Display(Name = "User")]
        public int? UserId { get; set; }
        public virtual User User { get; set; }

        [Display(Name = "Item")]
        public int ItemMasterId { get; set; }
        public virtual ItemMaster ItemMaster { get; set; }

        [Display(Name = "Location")]
        public int LocationId { get; set; }
        public virtual Location Location { get; set; }
    }
}

/*
 * Records one count of an item at a location by a user, keeping the counted Quantity beside
 * OldQuantity, the unit of measure, a ByItem flag and the count time.
 */
using TabletDirector.Models.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class CycleCount
    {
        public int Id { get; set; }

        /// <summary>
        /// All three foreign keys are non-nullable ints, so every count must name a location, an
        /// item and a user.
        /// </summary>
        public int LocationId { get; set; }
        public virtual Location Location { get; set; }

        public int ItemMasterId { get; set; }
        public virtual ItemMaster ItemMaster { get; set; }

        public int UserId { get; set; }
        public virtual User User { get; set; }

        public int Quantity { get; set; }

        public Enums.UOM UOM { get; set; }

        public int OldQuantity { get; set; }

        public bool ByItem { get; set; }

        public DateTime CountedDateTime { get; set; }
    }
}

/*
 * A named zone with a type, a sort Sequence and replenishment settings; ReplenishmentSize reuses
 * the LocationSize enum, and UserZones link the zone to the users working in it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class Zone
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        public ZoneType Type { get; set; }

        public int Sequence { get; set; }

        [Display(Name = "Enable Replenishment")]
        public bool EnableReplenishment { get; set; }

        [Display(Name = "Replenishment Size")]
        public LocationSize ReplenishmentSize { get; set; }

        public virtual ICollection<UserZone> UserZones { get; set; }
    }
}

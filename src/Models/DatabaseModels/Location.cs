using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A storage or pick location. A pre-pick location points at the home location it feeds
    /// (HomeLocation); the home location lists them as PrePickLocations.
    /// </summary>
    public class Location
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Display(Name = "Display Name")]
        public string DisplayName { get; set; }

        [Display(Name = "Location Type")]
        public LocationType LocType { get; set; }

        public LocationSize Size { get; set; }

        public string Group { get; set; }

        public int PickSequence { get; set; }

        public int AllocationSequence { get; set; }

        public int PutawaySequence { get; set; }

        public bool MultipleItems { get; set; }

        public bool PickLast { get; set; }

        public bool EnableRestock { get; set; }

        public bool PrePickAllocated { get; set; }

        public CycleCountStatus CycleCountStatus { get; set; }

        public DateTime? LastCycleCountDateTime { get; set; }
        public virtual User LastCycleCountUser { get; set; }

        public int? ZoneId { get; set; }
        public virtual Zone Zone { get; set; }

        public int? PutawayZoneId { get; set; }
        public virtual Zone PutawayZone { get; set; }

        public int? AreaId { get; set; }
        public virtual Area Area { get; set; }

        public int? OrderHeaderId { get; set; }
        public virtual OrderHeader OrderHeader { get; set; }

        public virtual Location HomeLocation { get; set; }

        public virtual ICollection<Location> PrePickLocations { get; set; }

        public virtual ICollection<ItemMaster> HomeForItems { get; set; }

        public virtual ICollection<OrderDetail> PickOrderDetails { get; set; }

        public virtual ICollection<OrderDetail> HomeOrderDetails { get; set; }

        public virtual ICollection<Inventory> Inventories { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// An item (SKU) with its handling rules, home location and replenishment settings.
    /// </summary>
    public class ItemMaster
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "Item Number")]
        public string ItemNumber { get; set; }

        [Display(Name = "Description")]
        public string ItemDescription { get; set; }

        public decimal ItemWeight { get; set; }

        public decimal ItemCube { get; set; }

        public string ImageUrl { get; set; }

        public int MasterQuantity { get; set; }

        public string Department { get; set; }

        public string UnitOfMeasure { get; set; }

        public string PalletUnitLabel { get; set; }

        public decimal UnitCost { get; set; }

        public int? CaseQuantity { get; set; }

        public int? BackOrderedQuantity { get; set; }

        public int ProductLineId { get; set; }

        public bool RequireLotNumber { get; set; }

        public bool RequireSerialNumber { get; set; }

        public bool RequireProductionDate { get; set; }

        public bool HasAttributes { get; set; }

        public bool EnableRestock { get; set; }

        public bool PreventLandingOnNonemptyLocation { get; set; }

        public int MinSlotQuantity { get; set; }

        public int RestockQuantity { get; set; }

        public int MinSlotQuantityM { get; set; }

        public int RestockQuantityM { get; set; }

        public int MaxQuantityToSlot { get; set; }

        public DateTime CreateDateTime { get; set; }

        public DateTime UpdatedDateTime { get; set; }

        public DateTime LastPickedDateTime { get; set; }

        public string CustomField1 { get; set; }

        public string CustomField2 { get; set; }

        public string CustomField3 { get; set; }

        public string CustomField4 { get; set; }

        public int? HomeLocationId { get; set; }
        public virtual Location HomeLocation { get; set; }

        public int? PutawayZoneId { get; set; }
        public virtual Zone PutawayZone { get; set; }

        public int? ReplenishmentZoneId { get; set; }
        public virtual Zone ReplenishmentZone { get; set; }

        public virtual ICollection<Location> DedicatedLocations { get; set; }

        public virtual ICollection<Zone> Zones { get; set; }

        public virtual ICollection<ItemAlias> ItemAliases { get; set; }

        public virtual ICollection<ItemMetadata> ItemMetadataList { get; set; }

        public virtual ICollection<Inventory> Inventories { get; set; }

        public virtual ICollection<OrderDetail> OrderDetails { get; set; }
    }
}

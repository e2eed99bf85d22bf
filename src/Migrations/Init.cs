/*
 * Holds the Entity Framework migration for the initial schema. Its Down method undoes that schema
 * in three passes: first the indexes on the foreign-key columns, then the foreign-key constraints,
 * and then the tables themselves. The explicit IMigrationMetadata members give the migrations
 * runner this migration's identifier and its target model. The target model is read from the
 * resources embedded for this class.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class Init : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        
        /// <summary>
        /// Reverts the schema. Every drop runs in one fixed order, indexes first, then foreign
        /// keys, then tables. That way no table is removed while a constraint in another table
        /// still points at it.
        /// </summary>
        public override void Down()
        {
            // The indexes on the foreign-key columns are removed before the constraints and tables
            // they belong to. Each call names the table and the single column the index covers.
            DropIndex("dbo.GroupUsers", new[] { "User_Id" });
            DropIndex("dbo.GroupUsers", new[] { "Group_Id" });
            DropIndex("dbo.UserDevices", new[] { "Device_Id" });
            DropIndex("dbo.UserDevices", new[] { "User_Id" });
            DropIndex("dbo.Inventories", new[] { "ContainerId" });
            DropIndex("dbo.Inventories", new[] { "ItemMasterId" });
            DropIndex("dbo.Containers", new[] { "CartCompartmentId" });
            DropIndex("dbo.Containers", new[] { "OrderHeaderId" });
            DropIndex("dbo.Containers", new[] { "LocationId" });
            DropIndex("dbo.CCLocationItems", new[] { "CCLocationId" });
            DropIndex("dbo.CCLocations", new[] { "DeviceId" });
            DropIndex("dbo.OrderDetailTags", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailPicks", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailPicks", new[] { "UserId" });
            DropIndex("dbo.Batches", new[] { "DeviceId" });
            DropIndex("dbo.CartCompartments", new[] { "CartTypeId" });
            DropIndex("dbo.UserZones", new[] { "ZoneId" });
            DropIndex("dbo.UserZones", new[] { "UserId" });
            DropIndex("dbo.ItemAlias", new[] { "ItemMasterId" });
            DropIndex("dbo.ItemSlots", new[] { "LocationId" });
            DropIndex("dbo.ItemSlots", new[] { "ItemMasterId" });
            // The Locations table carries an index on HomeLocationId, a column that refers back to
            // Locations itself.
            DropIndex("dbo.Locations", new[] { "HomeLocationId" });
            DropIndex("dbo.Locations", new[] { "OrderHeaderId" });
            DropIndex("dbo.Locations", new[] { "ZoneId" });
            DropIndex("dbo.Devices", new[] { "LocationId" });
            DropIndex("dbo.Devices", new[] { "CartTypeId" });
            DropIndex("dbo.Devices", new[] { "ZoneId" });
            DropIndex("dbo.OrderHeaders", new[] { "DeviceId" });
            DropIndex("dbo.OrderDetails", new[] { "CartId" });
            DropIndex("dbo.OrderDetails", new[] { "CartCompartmentId" });
            DropIndex("dbo.OrderDetails", new[] { "DeviceId" });
            DropIndex("dbo.OrderDetails", new[] { "OrderHeaderId" });
            DropIndex("dbo.OrderDetails", new[] { "BatchId" });
            DropIndex("dbo.OrderDetails", new[] { "HomeLocationId" });
            DropIndex("dbo.OrderDetails", new[] { "PickLocationId" });
            DropIndex("dbo.OrderDetails", new[] { "ItemMasterId" });
            // The foreign keys must be removed before any DropTable call. SQL Server refuses to
            // drop a table that another table's constraint still references. For example, Users is
            // referenced from GroupUsers, UserDevices, OrderDetailPicks and UserZones.
            DropForeignKey("dbo.GroupUsers", "User_Id", "dbo.Users");
            DropForeignKey("dbo.GroupUsers", "Group_Id", "dbo.Groups");
            DropForeignKey("dbo.UserDevices", "Device_Id", "dbo.Devices");
            DropForeignKey("dbo.UserDevices", "User_Id", "dbo.Users");
            DropForeignKey("dbo.Inventories", "ContainerId", "dbo.Containers");
            DropForeignKey("dbo.Inventories", "ItemMasterId", "dbo.ItemMasters");
            DropForeignKey("dbo.Containers", "CartCompartmentId", "dbo.CartCompartments");
            DropForeignKey("dbo.Containers", "OrderHeaderId", "dbo.OrderHeaders");
            DropForeignKey("dbo.Containers", "LocationId", "dbo.Locations");
            DropForeignKey("dbo.CCLocationItems", "CCLocationId", "dbo.CCLocations");
            DropForeignKey("dbo.CCLocations", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.OrderDetailTags", "OrderDetailId", "dbo.OrderDetails");
            DropForeignKey("dbo.OrderDetailPicks", "OrderDetailId", "dbo.OrderDetails");
            DropForeignKey("dbo.OrderDetailPicks", "UserId", "dbo.Users");
            DropForeignKey("dbo.Batches", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.CartCompartments", "CartTypeId", "dbo.CartTypes");
            DropForeignKey("dbo.UserZones", "ZoneId", "dbo.Zones");
            DropForeignKey("dbo.UserZones", "UserId", "dbo.Users");
            DropForeignKey("dbo.ItemAlias", "ItemMasterId", "dbo.ItemMasters");
            DropForeignKey("dbo.ItemSlots", "LocationId", "dbo.Locations");
            DropForeignKey("dbo.ItemSlots", "ItemMasterId", "dbo.ItemMasters");
            // This constraint links Locations to its own table through HomeLocationId. It has to
            // go before Locations can be dropped.
            DropForeignKey("dbo.Locations", "HomeLocationId", "dbo.Locations");
            DropForeignKey("dbo.Locations", "OrderHeaderId", "dbo.OrderHeaders");
            DropForeignKey("dbo.Locations", "ZoneId", "dbo.Zones");
            DropForeignKey("dbo.Devices", "LocationId", "dbo.Locations");
            DropForeignKey("dbo.Devices", "CartTypeId", "dbo.CartTypes");
            DropForeignKey("dbo.Devices", "ZoneId", "dbo.Zones");
            DropForeignKey("dbo.OrderHeaders", "DeviceId", "dbo.Devices");
            // OrderDetails has the most outgoing keys here, eight in all. They point to Carts,
            // CartCompartments, Devices, OrderHeaders, Batches, ItemMasters and Locations, with
            // two of them going to Locations.
            DropForeignKey("dbo.OrderDetails", "CartId", "dbo.Carts");
            DropForeignKey("dbo.OrderDetails", "CartCompartmentId", "dbo.CartCompartments");
            DropForeignKey("dbo.OrderDetails", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.OrderDetails", "OrderHeaderId", "dbo.OrderHeaders");
            DropForeignKey("dbo.OrderDetails", "BatchId", "dbo.Batches");
            DropForeignKey("dbo.OrderDetails", "HomeLocationId", "dbo.Locations");
            DropForeignKey("dbo.OrderDetails", "PickLocationId", "dbo.Locations");
            DropForeignKey("dbo.OrderDetails", "ItemMasterId", "dbo.ItemMasters");
            // Once every constraint above is gone, the tables no longer depend on each other.
            // Printers and Carts are also dropped here, although no constraint or index was listed
            // for them.
            DropTable("dbo.GroupUsers");
            DropTable("dbo.UserDevices");
            DropTable("dbo.Printers");
            DropTable("dbo.Inventories");
            DropTable("dbo.Containers");
            DropTable("dbo.CCLocationItems");
            DropTable("dbo.CCLocations");
            DropTable("dbo.OrderDetailTags");
            DropTable("dbo.OrderDetailPicks");
            DropTable("dbo.Carts");
            DropTable("dbo.Batches");
            DropTable("dbo.CartCompartments");
            DropTable("dbo.CartTypes");
            DropTable("dbo.Groups");
            DropTable("dbo.Users");
            DropTable("dbo.UserZones");
            DropTable("dbo.ItemAlias");
            DropTable("dbo.ItemMasters");
            DropTable("dbo.ItemSlots");
            DropTable("dbo.Locations");
            DropTable("dbo.Zones");
            DropTable("dbo.Devices");
            DropTable("dbo.OrderHeaders");
            DropTable("dbo.OrderDetails");
        }
        
        /// <summary>
        /// The ResourceManager is keyed on the Init type, so it reads the resource set embedded
        /// alongside this class. The Target property looks up its string here each time it is
        /// accessed.
        /// </summary>
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Init));

        public override void Up()
        {
        }

        /// <summary>
        /// Returns the model snapshot stored under the resource key "Target". The migrations
        /// pipeline treats it as the model state this migration produces.
        /// </summary>
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        /// <summary>
        /// A fixed identifier for this migration. Entity Framework orders migrations by this id and
        /// records it in the migration history table once the migration is applied.
        /// </summary>
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201207301820298_Init"; }
        }
        
        /// <summary>
        /// Returning null means this class supplies no source model.
        /// </summary>
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
    }
}

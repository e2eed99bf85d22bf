/*
 * Retires the ItemSlots table. Each item's type-0 slot becomes its HomeLocationId on ItemMasters,
 * and type-3 slots become zero-quantity Inventories rows, before ItemSlots is dropped. Up also
 * adds a PrePickAllocated flag to Locations and removes two slotting permissions from Groups. Down
 * rebuilds an empty ItemSlots table and restores the schema, but none of the moved data.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Version2 : DbMigration
    {
        public override void Up()
        {
            // The keys and indexes on ItemSlots are removed first so the table can be dropped at
            // the end, and its rows are still read below.
            DropForeignKey("dbo.ItemSlots", "ItemMasterId", "dbo.ItemMasters");
            DropForeignKey("dbo.ItemSlots", "LocationId", "dbo.Locations");
            DropIndex("dbo.ItemSlots", new[] { "ItemMasterId" });
            DropIndex("dbo.ItemSlots", new[] { "LocationId" });
            AddColumn("dbo.Locations", "PrePickAllocated", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ItemMasters", "HomeLocationId", c => c.Int());
            CreateIndex("dbo.ItemMasters", "HomeLocationId");
            AddForeignKey("dbo.ItemMasters", "HomeLocationId", "dbo.Locations", "Id");
            DropColumn("dbo.Groups", "AllowSlottingRestock");
            DropColumn("dbo.Groups", "AllowSlottingClear");

            // Must run after HomeLocationId is added and before ItemSlots is dropped; items
            // without a type-0 slot keep a null HomeLocationId.
            Sql(@"UPDATE ItemMasters
                SET HomeLocationId = slt.LocationId
                FROM ItemMasters itm
                INNER JOIN ItemSlots slt
                    ON itm.Id = slt.ItemMasterId
                WHERE slt.SlotType = 0");

            // The left join with the Inventories.Id IS NULL test skips item and location pairs
            // that already have an inventory row, so no duplicates are created. A missing
            // DateCreated falls back to the current time.
            Sql(@"INSERT INTO Inventories
                  (Quantity, ItemMasterId, LocationId, CreateDateTime)
                  SELECT 0, ItemSlots.ItemMasterId, ItemSlots.LocationId, ISNULL(DateCreated, GETDATE())
                  FROM ItemSlots
                  LEFT JOIN Inventories
                    ON ItemSlots.ItemMasterId = Inventories.ItemMasterId 
                    AND ItemSlots.LocationId = Inventories.LocationId
                  WHERE SlotType = 3
                    AND Inventories.Id IS NULL");

            DropTable("dbo.ItemSlots");
        }
        
        public override void Down()
        {
            // The table is recreated without rows; its indexes and foreign keys are added only at
            // the end, after the other columns are restored.
            CreateTable(
                "dbo.ItemSlots",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Quantity = c.Int(nullable: false),
                        SlotType = c.Int(nullable: false),
                        ItemMasterId = c.Int(nullable: false),
                        LocationId = c.Int(nullable: false),
                        RevisionNbr = c.Int(nullable: false),
                        UpdateDateTime = c.DateTime(),
                        UpdateUserId = c.Int(),
                        CreateDateTime = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.Groups", "AllowSlottingClear", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowSlottingRestock", c => c.Boolean(nullable: false, defaultValue: false));
            DropForeignKey("dbo.ItemMasters", "HomeLocationId", "dbo.Locations");
            DropIndex("dbo.ItemMasters", new[] { "HomeLocationId" });
            DropColumn("dbo.ItemMasters", "HomeLocationId");
            DropColumn("dbo.Locations", "PrePickAllocated");
            CreateIndex("dbo.ItemSlots", "LocationId");
            CreateIndex("dbo.ItemSlots", "ItemMasterId");
            AddForeignKey("dbo.ItemSlots", "LocationId", "dbo.Locations", "Id", cascadeDelete: true);
            AddForeignKey("dbo.ItemSlots", "ItemMasterId", "dbo.ItemMasters", "Id", cascadeDelete: true);
        }
    }
}

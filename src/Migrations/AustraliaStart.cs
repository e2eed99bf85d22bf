/*
 * Reworks how item masters and locations reference each other. It drops the HomeLocationId foreign
 * key and adds nullable links in both directions, each with an index and a key. It also adds
 * size-specific quantity columns, color and priority columns on order details, and a ColorConfigs
 * table. Down undoes these steps in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AustraliaStart : DbMigration
    {
        public override void Up()
        {
            // Only the constraint is removed. The HomeLocationId column stays, which lets Down put
            // the key back on it.
            DropForeignKey("dbo.ItemMasters", "HomeLocationId", "dbo.Locations");
            CreateTable(
                "dbo.ColorConfigs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Color = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Both new link columns are nullable, so existing rows get null and the foreign keys
            // added below accept current data.
            AddColumn("dbo.Locations", "ItemMaster_Id", c => c.Int());
            AddColumn("dbo.ItemMasters", "RestockQuantityM", c => c.Int(nullable: false));
            AddColumn("dbo.ItemMasters", "MinSlotQuantityM", c => c.Int(nullable: false));
            AddColumn("dbo.ItemMasters", "RestockQuantityL", c => c.Int(nullable: false));
            AddColumn("dbo.ItemMasters", "MinSlotQuantityL", c => c.Int(nullable: false));
            AddColumn("dbo.ItemMasters", "Location_Id", c => c.Int());
            AddColumn("dbo.OrderDetails", "Color", c => c.Int(nullable: false));
            AddColumn("dbo.OrderDetails", "PresentationPriority", c => c.Int(nullable: false));
            CreateIndex("dbo.Locations", "ItemMaster_Id");
            CreateIndex("dbo.ItemMasters", "Location_Id");
            // These two keys point at each other's tables, which forms a reference cycle between
            // Locations and ItemMasters.
            AddForeignKey("dbo.Locations", "ItemMaster_Id", "dbo.ItemMasters", "Id");
            AddForeignKey("dbo.ItemMasters", "Location_Id", "dbo.Locations", "Id");
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first because a column that a constraint still references
            // cannot be dropped.
            DropForeignKey("dbo.ItemMasters", "Location_Id", "dbo.Locations");
            DropForeignKey("dbo.Locations", "ItemMaster_Id", "dbo.ItemMasters");
            DropIndex("dbo.ItemMasters", new[] { "Location_Id" });
            DropIndex("dbo.Locations", new[] { "ItemMaster_Id" });
            DropColumn("dbo.OrderDetails", "PresentationPriority");
            DropColumn("dbo.OrderDetails", "Color");
            DropColumn("dbo.ItemMasters", "Location_Id");
            DropColumn("dbo.ItemMasters", "MinSlotQuantityL");
            DropColumn("dbo.ItemMasters", "RestockQuantityL");
            DropColumn("dbo.ItemMasters", "MinSlotQuantityM");
            DropColumn("dbo.ItemMasters", "RestockQuantityM");
            DropColumn("dbo.Locations", "ItemMaster_Id");
            DropTable("dbo.ColorConfigs");
            // Restores the key that Up dropped at its start.
            AddForeignKey("dbo.ItemMasters", "HomeLocationId", "dbo.Locations", "Id");
        }
    }
}

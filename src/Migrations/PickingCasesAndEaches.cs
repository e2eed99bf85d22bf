/*
 * Adds a required UOM column to order detail picks, and uses unique indexes to make order numbers,
 * location names and item numbers unique.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PickingCasesAndEaches : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderDetailPicks", "UOM", c => c.Int(nullable: false));
            // Capped at 450 characters so the column fits SQL Server's 900-byte index key limit.
            AlterColumn("dbo.OrderHeaders", "OrderNumber", c => c.String(nullable: false, maxLength: 450));
            // Each unique index fails to build if existing rows hold duplicate values.
            CreateIndex("dbo.OrderHeaders", "OrderNumber", true);
            CreateIndex("dbo.Locations", "Name", true, name: "UniqueName");
            CreateIndex("dbo.ItemMasters", "ItemNumber", true, name: "UniqueItemNumber");
        }
        
        public override void Down()
        {
            DropIndex("dbo.ItemMasters", "UniqueItemNumber");
            DropIndex("dbo.Locations", "UniqueName");
            DropIndex("dbo.OrderHeaders", new[] { "OrderNumber" });
            AlterColumn("dbo.OrderHeaders", "OrderNumber", c => c.String(nullable: false));
            DropColumn("dbo.OrderDetailPicks", "UOM");
        }
    }
}

/*
 * Entity Framework migration that drops OrderDetails.OverrideZoneId, with its foreign key to Zones
 * and its index, plus Locations.Pickable; Down re-adds them.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ImportCleanup : DbMigration
    {
        public override void Up()
        {
            // The foreign key and index go before the column they reference.
            DropForeignKey("dbo.OrderDetails", "OverrideZoneId", "dbo.Zones");
            DropIndex("dbo.OrderDetails", new[] { "OverrideZoneId" });
            DropColumn("dbo.Locations", "Pickable");
            DropColumn("dbo.OrderDetails", "OverrideZoneId");
        }
        
        public override void Down()
        {
            // The steps run in reverse order, and values dropped by Up are not restored.
            AddColumn("dbo.OrderDetails", "OverrideZoneId", c => c.Int());
            AddColumn("dbo.Locations", "Pickable", c => c.Boolean(nullable: false));
            CreateIndex("dbo.OrderDetails", "OverrideZoneId");
            AddForeignKey("dbo.OrderDetails", "OverrideZoneId", "dbo.Zones", "Id");
        }
    }
}

/*
 * Adds an allocation method and two flags to AppSettings, and a required PutawaySequence to
 * Locations. It also drops RemovePickFromCartOnOrderComplete; Down recreates that column but
 * cannot bring back its earlier values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LocPutSequence : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "AllocationMethod", c => c.Int(nullable: false));
            AddColumn("dbo.AppSettings", "ReportInventoryQuantities", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "AllowPickOverride", c => c.Boolean(nullable: false));
            AddColumn("dbo.Locations", "PutawaySequence", c => c.Int(nullable: false));
            DropColumn("dbo.AppSettings", "RemovePickFromCartOnOrderComplete");

            // Runs after the column is added, so every existing settings row starts with inventory
            // quantity reporting turned on.
            Sql("UPDATE AppSettings SET ReportInventoryQuantities = 1");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AppSettings", "RemovePickFromCartOnOrderComplete", c => c.Boolean(nullable: false));
            DropColumn("dbo.Locations", "PutawaySequence");
            DropColumn("dbo.AppSettings", "AllowPickOverride");
            DropColumn("dbo.AppSettings", "ReportInventoryQuantities");
            DropColumn("dbo.AppSettings", "AllocationMethod");
        }
    }
}

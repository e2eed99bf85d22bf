/*
 * Moves cycle counting from a flag on each location and a timestamp on each inventory row to a
 * CycleCounts table that records each count's item, location, user, old and new quantities and
 * time. Up creates that table, adds three settings columns, carries the old location flag into the
 * new status column through raw SQL, then drops the two old columns. Down reverses these schema
 * steps.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CycleCountRewrite : DbMigration
    {
        public override void Up()
        {
            // Each of the three foreign keys cascades, so deleting an item master, location or
            // user also deletes its cycle count rows, and each key column gets its own index.
            CreateTable(
                "dbo.CycleCounts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ItemMasterId = c.Int(nullable: false),
                        LocationId = c.Int(nullable: false),
                        NewQuantity = c.Int(nullable: false),
                        PreviousQuantity = c.Int(nullable: false),
                        UserId = c.Int(nullable: false),
                        DateCounted = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ItemMasters", t => t.ItemMasterId, cascadeDelete: true)
                .ForeignKey("dbo.Locations", t => t.LocationId, cascadeDelete: true)
                .ForeignKey("dbo.Users", t => t.UserId, cascadeDelete: true)
                .Index(t => t.ItemMasterId)
                .Index(t => t.LocationId)
                .Index(t => t.UserId);
            
            AddColumn("dbo.AppSettings", "AutoApplyCycleCounts", c => c.Boolean(nullable: false));
            AddColumn("dbo.Locations", "CycleCountStatus", c => c.Int(nullable: false));
            AddColumn("dbo.Groups", "HideCycleCountQuantity", c => c.Boolean(nullable: false));
            // Must run after CycleCountStatus is added and before NeedsCycleCount is dropped; the
            // old boolean converts to 1 or 0, so a location that needed a count gets status 1 and
            // the rest get 0.
            Sql("UPDATE Locations SET CycleCountStatus = NeedsCycleCount");

            DropColumn("dbo.Locations", "NeedsCycleCount");
            DropColumn("dbo.Inventories", "CycleCountDateTime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Inventories", "CycleCountDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.Locations", "NeedsCycleCount", c => c.Boolean(nullable: false));
            DropForeignKey("dbo.CycleCounts", "UserId", "dbo.Users");
            DropForeignKey("dbo.CycleCounts", "LocationId", "dbo.Locations");
            DropForeignKey("dbo.CycleCounts", "ItemMasterId", "dbo.ItemMasters");
            DropIndex("dbo.CycleCounts", new[] { "UserId" });
            DropIndex("dbo.CycleCounts", new[] { "LocationId" });
            DropIndex("dbo.CycleCounts", new[] { "ItemMasterId" });
            DropColumn("dbo.Groups", "HideCycleCountQuantity");
            DropColumn("dbo.Locations", "CycleCountStatus");
            DropColumn("dbo.AppSettings", "AutoApplyCycleCounts");
            DropTable("dbo.CycleCounts");
        }
    }
}

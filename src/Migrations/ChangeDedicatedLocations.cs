/*
 * Replaces the two single-valued links between item masters and locations with a many-to-many join
 * table, and makes location Size a required integer that defaults to 0. Up drops the old keys and
 * indexes, builds the join table, fills in missing sizes, tightens Size, then drops the old
 * columns. Down rebuilds the old shape in roughly the reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeDedicatedLocations : DbMigration
    {
        public override void Up()
        {
            // Keys and indexes are removed before the columns they cover, which are dropped only
            // at the end of Up.
            DropForeignKey("dbo.Locations", "ItemMaster_Id", "dbo.ItemMasters");
            DropForeignKey("dbo.ItemMasters", "Location_Id", "dbo.Locations");
            DropIndex("dbo.Locations", new[] { "ItemMaster_Id" });
            DropIndex("dbo.ItemMasters", new[] { "Location_Id" });
            // The composite key allows each item master and location pair only once, and cascade
            // delete removes a pair's row when either side is deleted.
            CreateTable(
                "dbo.ItemMasterLocations",
                c => new
                    {
                        ItemMaster_Id = c.Int(nullable: false),
                        Location_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemMaster_Id, t.Location_Id })
                .ForeignKey("dbo.ItemMasters", t => t.ItemMaster_Id, cascadeDelete: true)
                .ForeignKey("dbo.Locations", t => t.Location_Id, cascadeDelete: true)
                .Index(t => t.ItemMaster_Id)
                .Index(t => t.Location_Id);
            
            // Update all non-defined Sizes to 0 so as not to violate constraint
            Sql("Update Locations Set Size = 0 Where Size IS NULL;");

            AlterColumn("dbo.Locations", "Size", c => c.Int(nullable: false, defaultValue: 0));
            DropColumn("dbo.Locations", "ItemMaster_Id");
            DropColumn("dbo.ItemMasters", "Location_Id");
        }
        
        public override void Down()
        {
            // The old columns are restored first, so the indexes and keys rebuilt at the end have
            // columns to attach to.
            AddColumn("dbo.ItemMasters", "Location_Id", c => c.Int());
            AddColumn("dbo.Locations", "ItemMaster_Id", c => c.Int());
            DropForeignKey("dbo.ItemMasterLocations", "Location_Id", "dbo.Locations");
            DropForeignKey("dbo.ItemMasterLocations", "ItemMaster_Id", "dbo.ItemMasters");
            DropIndex("dbo.ItemMasterLocations", new[] { "Location_Id" });
            DropIndex("dbo.ItemMasterLocations", new[] { "ItemMaster_Id" });
            AlterColumn("dbo.Locations", "Size", c => c.Int());
            DropTable("dbo.ItemMasterLocations");
            CreateIndex("dbo.ItemMasters", "Location_Id");
            CreateIndex("dbo.Locations", "ItemMaster_Id");
            AddForeignKey("dbo.ItemMasters", "Location_Id", "dbo.Locations", "Id");
            AddForeignKey("dbo.Locations", "ItemMaster_Id", "dbo.ItemMasters", "Id");
        }
    }
}

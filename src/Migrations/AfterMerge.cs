/*
 * Defines one schema step as a pair of inverse operations. Up adds purchase-order tables: headers
 * tied to a vendor, and detail lines tied to a header, an item master, and optionally a received
 * location, device and putaway user. It also adds four required integer columns to existing
 * tables. Down removes exactly what Up added, in an order where each dependency is dropped before
 * the thing it points at.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AfterMerge : DbMigration
    {
        public override void Up()
        {
            // Deleting a PoHeaders or ItemMasters row also deletes its detail lines. The other
            // three links have no cascade, and their columns are nullable, so a line can exist
            // before it is received, scanned or put away.
            CreateTable(
                "dbo.PoDetails",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ItemMasterId = c.Int(nullable: false),
                        PoHeaderId = c.Int(nullable: false),
                        ReceivedLocationId = c.Int(),
                        PurchaseOrderQuantity = c.Int(nullable: false),
                        DeviceId = c.Int(),
                        ReceivedQuantity = c.Int(nullable: false),
                        BackOrderedQuantity = c.Int(nullable: false),
                        EstimatedReceivingDateTime = c.DateTime(),
                        PutawayUserId = c.Int(),
                        PutawayQuantity = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PoHeaders", t => t.PoHeaderId, cascadeDelete: true)
                .ForeignKey("dbo.ItemMasters", t => t.ItemMasterId, cascadeDelete: true)
                .ForeignKey("dbo.Locations", t => t.ReceivedLocationId)
                .ForeignKey("dbo.Devices", t => t.DeviceId)
                .ForeignKey("dbo.Users", t => t.PutawayUserId)
                .Index(t => t.PoHeaderId)
                .Index(t => t.ItemMasterId)
                .Index(t => t.ReceivedLocationId)
                .Index(t => t.DeviceId)
                .Index(t => t.PutawayUserId);
            
            // A header needs a vendor, but a vendor with headers cannot be deleted, because this
            // link has no cascade.
            CreateTable(
                "dbo.PoHeaders",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        VendorId = c.Int(nullable: false),
                        Carrier = c.String(),
                        Vehicle = c.String(),
                        EstimatedArrivalDateTime = c.DateTime(),
                        ArrivalDateTime = c.DateTime(),
                        OpenFlag = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Vendors", t => t.VendorId)
                .Index(t => t.VendorId);
            
            // Declared without a default value, so these columns must be non-nullable integers on
            // every existing row.
            AddColumn("dbo.Groups", "VerifyReceivingQuantity", c => c.Int(nullable: false));
            AddColumn("dbo.ItemMasters", "BackOrderedQuantity", c => c.Int(nullable: false));
            AddColumn("dbo.ItemSlots", "MinQuantity", c => c.Int(nullable: false));
            AddColumn("dbo.ItemSlots", "MaxQuantity", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Indexes and foreign keys go first, so that the columns and tables they cover can
            // then be dropped.
            DropIndex("dbo.PoHeaders", new[] { "VendorId" });
            DropIndex("dbo.PoDetails", new[] { "PutawayUserId" });
            DropIndex("dbo.PoDetails", new[] { "DeviceId" });
            DropIndex("dbo.PoDetails", new[] { "ReceivedLocationId" });
            DropIndex("dbo.PoDetails", new[] { "ItemMasterId" });
            DropIndex("dbo.PoDetails", new[] { "PoHeaderId" });
            DropForeignKey("dbo.PoHeaders", "VendorId", "dbo.Vendors");
            DropForeignKey("dbo.PoDetails", "PutawayUserId", "dbo.Users");
            DropForeignKey("dbo.PoDetails", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.PoDetails", "ReceivedLocationId", "dbo.Locations");
            DropForeignKey("dbo.PoDetails", "ItemMasterId", "dbo.ItemMasters");
            DropForeignKey("dbo.PoDetails", "PoHeaderId", "dbo.PoHeaders");
            DropColumn("dbo.ItemSlots", "MaxQuantity");
            DropColumn("dbo.ItemSlots", "MinQuantity");
            DropColumn("dbo.ItemMasters", "BackOrderedQuantity");
            DropColumn("dbo.Groups", "VerifyReceivingQuantity");
            // Dropping PoHeaders before PoDetails works only because the PoDetails foreign key to
            // PoHeaders was removed above.
            DropTable("dbo.PoHeaders");
            DropTable("dbo.PoDetails");
        }
    }
}

/*
 * Adds tables for shipping boxes per order header, for the order-detail lines packed into each
 * box, and for serial numbers recorded per order detail. Up creates the box table before the
 * box-item table because box items reference it. Down removes indexes and keys first, then drops
 * the tables in reverse order, so no table is dropped while another still points at it.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Linq;
    
    public partial class ShippingBoxes : DbMigration
    {
        public override void Up()
        {
            // Deleting an order header cascades to its boxes, and through the next table's
            // cascading key on to their items. Box dimensions are required integers, while Weight
            // and TrackingNumber are optional strings.
            CreateTable(
                "dbo.ShippingBoxes",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderHeaderId = c.Int(nullable: false),
                        BoxNumber = c.Int(nullable: false),
                        TrackingNumber = c.String(),
                        Length = c.Int(nullable: false),
                        Width = c.Int(nullable: false),
                        Height = c.Int(nullable: false),
                        Weight = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OrderHeaders", t => t.OrderHeaderId, cascadeDelete: true)
                .Index(t => t.OrderHeaderId);

            // Only the box key cascades; the order-detail key does not. An order detail that still
            // appears in a box item cannot be deleted until that item is removed.
            CreateTable(
                "dbo.ShippingBoxItems",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ShippingBoxId = c.Int(nullable: false),
                        OrderDetailId = c.Int(nullable: false),
                        Sequence = c.Int(nullable: false),
                        Quantity = c.Int(nullable: false),
                        Price = c.Int(nullable: false),
                        ItemNumber = c.String(),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ShippingBoxes", t => t.ShippingBoxId, cascadeDelete: true)
                .ForeignKey("dbo.OrderDetails", t => t.OrderDetailId)
                .Index(t => t.ShippingBoxId)
                .Index(t => t.OrderDetailId);
            
            // Each serial row belongs to one order detail and is deleted with it. SerialNumber is
            // required, while Sequence carries no unique constraint here.
            CreateTable(
                "dbo.OrderDetailSerials",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderDetailId = c.Int(nullable: false),
                        Sequence = c.Int(nullable: false),
                        SerialNumber = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OrderDetails", t => t.OrderDetailId, cascadeDelete: true).Index(t => t.OrderDetailId);

        }
        
        public override void Down()
        {
            DropIndex("dbo.OrderDetailSerials", new[] { "OrderDetailId" });
            DropIndex("dbo.ShippingBoxItems", new[] { "OrderDetailId" });
            DropIndex("dbo.ShippingBoxItems", new[] { "ShippingBoxId" });
            DropIndex("dbo.ShippingBoxes", new[] { "OrderHeaderId" });
            DropForeignKey("dbo.OrderDetailSerials", "OrderDetailId", "dbo.OrderDetails");
            DropForeignKey("dbo.ShippingBoxItems", "OrderDetailId", "dbo.OrderDetails");
            DropForeignKey("dbo.ShippingBoxItems", "ShippingBoxId", "dbo.ShippingBoxes");
            DropForeignKey("dbo.ShippingBoxes", "OrderHeaderId", "dbo.OrderHeaders");
            DropTable("dbo.OrderDetailSerials");
            DropTable("dbo.ShippingBoxItems");
            DropTable("dbo.ShippingBoxes");
        }
    }
}

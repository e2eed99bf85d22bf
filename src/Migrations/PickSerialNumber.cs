/*
 * Merges the separate lot and serial tables of order details into one OrderDetailLotSerials table,
 * copying the lot rows across, and Down splits it back. Up builds the new table before the copy
 * and drops the old tables only after it. Down restores the old tables, copies rows back, then
 * restores their indexes and foreign keys.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class PickSerialNumber : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PickSerialNumber));

        string IMigrationMetadata.Id
        {
            get { return "201310091624214_PickSerialNumber"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            // The foreign keys and indexes of the two old tables are removed explicitly before
            // DropTable removes the tables below.
            DropForeignKey("dbo.OrderDetailLots", "OrderDetailId", "dbo.OrderDetails");
            DropForeignKey("dbo.OrderDetailSerials", "OrderDetailId", "dbo.OrderDetails");
            DropIndex("dbo.OrderDetailLots", new[] { "OrderDetailId" });
            DropIndex("dbo.OrderDetailSerials", new[] { "OrderDetailId" });
            // Rows are deleted with their order detail through the cascading foreign key, and the
            // index on OrderDetailId backs that key.
            CreateTable(
                "dbo.OrderDetailLotSerials",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderDetailId = c.Int(nullable: false),
                        LotNumber = c.String(),
                        SerialNumber = c.String(),
                        Quantity = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.OrderDetails", t => t.OrderDetailId, cascadeDelete: true)
                .Index(t => t.OrderDetailId);
            
            // Only lot rows are copied: SerialNumber is left NULL and each copied row gets a new
            // identity Id, while rows of OrderDetailSerials are not carried over before that table
            // is dropped.
            Sql(@"
                INSERT INTO OrderDetailLotSerials (OrderDetailId, LotNumber, Quantity) 
                SELECT OrderDetailId, LotNumber, Quantity 
                FROM OrderDetailLots");

            DropTable("dbo.OrderDetailLots");
            DropTable("dbo.OrderDetailSerials");
        }
        
        public override void Down()
        {
            // The old tables are recreated without indexes or foreign keys, which are added at the
            // end after the data copy.
            CreateTable(
                "dbo.OrderDetailSerials",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderDetailId = c.Int(nullable: false),
                        SerialNumber = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.OrderDetailLots",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderDetailId = c.Int(nullable: false),
                        LotNumber = c.String(nullable: false),
                        Quantity = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropIndex("dbo.OrderDetailLotSerials", new[] { "OrderDetailId" });
            DropForeignKey("dbo.OrderDetailLotSerials", "OrderDetailId", "dbo.OrderDetails");

            // LotNumber is declared non-nullable in OrderDetailLots, so this copy only succeeds if
            // no OrderDetailLotSerials row has a NULL LotNumber; serial numbers are not copied
            // back, leaving OrderDetailSerials empty.
            Sql(@"
                INSERT INTO OrderDetailLots (OrderDetailId, LotNumber, Quantity) 
                SELECT OrderDetailId, LotNumber, Quantity 
                FROM OrderDetailLotSerials");

            DropTable("dbo.OrderDetailLotSerials");
            CreateIndex("dbo.OrderDetailSerials", "OrderDetailId");
            CreateIndex("dbo.OrderDetailLots", "OrderDetailId");
            AddForeignKey("dbo.OrderDetailSerials", "OrderDetailId", "dbo.OrderDetails", "Id", cascadeDelete: true);
            AddForeignKey("dbo.OrderDetailLots", "OrderDetailId", "dbo.OrderDetails", "Id", cascadeDelete: true);
        }
    }
}

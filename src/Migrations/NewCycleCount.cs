/*
 * An Entity Framework code-first migration that reshapes the inventory schema. Up removes the
 * container and cycle-count location tables, and it moves Inventories from a container link to a
 * direct location link with two count-related columns. Down rebuilds those tables and restores the
 * container link. In both methods, foreign keys and indexes come off before the columns and tables
 * they touch, and they are created only after their columns and target tables exist.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class NewCycleCount : DbMigration
    {
        public override void Up()
        {
            // Foreign keys go first because SQL Server will not drop a referenced table, or a
            // column used by a constraint, while that constraint exists.
            DropForeignKey("dbo.CCLocations", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.CCLocationItems", "CCLocationId", "dbo.CCLocations");
            DropForeignKey("dbo.Containers", "LocationId", "dbo.Locations");
            DropForeignKey("dbo.Containers", "OrderHeaderId", "dbo.OrderHeaders");
            DropForeignKey("dbo.Containers", "CartCompartmentId", "dbo.CartCompartments");
            DropForeignKey("dbo.Inventories", "ContainerId", "dbo.Containers");
            // Indexes on the columns and tables about to be removed are dropped here, so they
            // cannot block the later DropColumn and DropTable calls.
            DropIndex("dbo.CCLocations", new[] { "DeviceId" });
            DropIndex("dbo.CCLocationItems", new[] { "CCLocationId" });
            DropIndex("dbo.Containers", new[] { "LocationId" });
            DropIndex("dbo.Containers", new[] { "OrderHeaderId" });
            DropIndex("dbo.Containers", new[] { "CartCompartmentId" });
            DropIndex("dbo.Inventories", new[] { "ContainerId" });
            // All three new columns are non-nullable, so existing Inventories rows must receive a
            // value for each of them when the column is added.
            AddColumn("dbo.Inventories", "OldQuantity", c => c.Int(nullable: false));
            AddColumn("dbo.Inventories", "CycleCountDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.Inventories", "LocationId", c => c.Int(nullable: false));
            // The key is added only after its column exists, and the index follows it. With
            // cascadeDelete, deleting a Location also deletes its Inventories rows.
            AddForeignKey("dbo.Inventories", "LocationId", "Locations", "Id", cascadeDelete: true);
            CreateIndex("dbo.Inventories", "LocationId");
            // These guarded raw statements drop the constraints by name only if they still exist.
            // The step therefore does not fail when DropForeignKey has already removed them, or
            // when they never existed under that name.
            Sql(@"IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_Inventories_Containers_ContainerId')
                  ALTER TABLE Inventories DROP CONSTRAINT [FK_Inventories_Containers_ContainerId]");
            Sql(@"IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_CCLocationItems_CCLocations_CCLocationId')
                  ALTER TABLE CCLocationItems DROP CONSTRAINT [FK_CCLocationItems_CCLocations_CCLocationId]");
            // ContainerId can be dropped only now, after its index and foreign key are gone.
            DropColumn("dbo.Inventories", "ContainerId");
            // The tables are dropped last, once every constraint that referenced them has been
            // removed above.
            DropTable("dbo.CCLocations");
            DropTable("dbo.CCLocationItems");
            DropTable("dbo.Containers");
        }
        
        public override void Down()
        {
            // Only the structure is recreated, so the rows that Up removed are not brought back.
            CreateTable(
                "dbo.Containers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ContainerNumber = c.String(),
                        LocationId = c.Int(),
                        OrderHeaderId = c.Int(),
                        CartCompartmentId = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.CCLocationItems",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CCLocationId = c.Int(nullable: false),
                        Item = c.String(nullable: false),
                        ContainerNumber = c.String(),
                        Lot = c.String(),
                        QOHLot = c.String(),
                        BadLot = c.String(),
                        Actual = c.Int(nullable: false),
                        Complete = c.Boolean(nullable: false),
                        OldActual = c.Int(nullable: false),
                        ActionType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.CCLocations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Location = c.String(),
                        WorkLabel = c.String(),
                        Cycle = c.Int(nullable: false),
                        Complete = c.Boolean(nullable: false),
                        DeviceId = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            // ContainerId comes back as non-nullable, and later it gets a cascading foreign key to
            // Containers, which is empty at that point.
            AddColumn("dbo.Inventories", "ContainerId", c => c.Int(nullable: false));
            // The index and foreign key on LocationId come off before the column itself is
            // dropped.
            DropIndex("dbo.Inventories", new[] { "LocationId" });
            DropForeignKey("dbo.Inventories", "LocationId", "dbo.Locations");
            DropColumn("dbo.Inventories", "LocationId");
            DropColumn("dbo.Inventories", "CycleCountDateTime");
            DropColumn("dbo.Inventories", "OldQuantity");
            // Indexes are rebuilt before foreign keys, which reverses the order in which Up
            // removed them.
            CreateIndex("dbo.Inventories", "ContainerId");
            CreateIndex("dbo.Containers", "CartCompartmentId");
            CreateIndex("dbo.Containers", "OrderHeaderId");
            CreateIndex("dbo.Containers", "LocationId");
            CreateIndex("dbo.CCLocationItems", "CCLocationId");
            CreateIndex("dbo.CCLocations", "DeviceId");
            // Foreign keys come last because they need both the indexed columns and the recreated
            // target tables. Only the Inventories and CCLocationItems keys cascade deletes.
            AddForeignKey("dbo.Inventories", "ContainerId", "dbo.Containers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.Containers", "CartCompartmentId", "dbo.CartCompartments", "Id");
            AddForeignKey("dbo.Containers", "OrderHeaderId", "dbo.OrderHeaders", "Id");
            AddForeignKey("dbo.Containers", "LocationId", "dbo.Locations", "Id");
            AddForeignKey("dbo.CCLocationItems", "CCLocationId", "dbo.CCLocations", "Id", cascadeDelete: true);
            AddForeignKey("dbo.CCLocations", "DeviceId", "dbo.Devices", "Id");
        }
    }
}

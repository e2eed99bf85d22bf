/*
 * An Entity Framework code-first migration that reshapes purchase-order receiving. Up replaces the
 * per-detail receiving columns and the separate lot and serial tables with one PoDetailReceipts
 * table, moves DeviceId from details to headers, and swaps old group receiving flags for new ones.
 * It also marks items in one named zone as requiring a lot number. Down restores the old schema in
 * reverse. Throughout, foreign keys and indexes are removed before the columns or tables they sit
 * on, and added only after those exist.
 */
namespace TabletDirector.Migrations {
  using System;
  using System.Data.Entity.Migrations;
  using System.Data.Entity.Migrations.Infrastructure;
  using System.Resources;

  public sealed class PoRewrite : DbMigration, IMigrationMetadata {
    /// <summary>
    /// Keyed by this type, so it reads the resource file embedded under the class's name, which
    /// holds the Target value.
    /// </summary>
    private readonly ResourceManager Resources = new ResourceManager(typeof(PoRewrite));

    string IMigrationMetadata.Id {
      // Entity Framework orders migrations by this Id, so the timestamp prefix decides where it
      // runs, and records the Id in its history table once applied.
      get { return "201401081636222_PoRewrite"; }
    }

    string IMigrationMetadata.Source {
      get { return null; }
    }

    string IMigrationMetadata.Target {
      // The serialized model snapshot after this migration, which Entity Framework compares with
      // the current model to detect pending changes.
      get { return Resources.GetString("Target"); }
    }

    public override void Up() {
      // Constraints go first because the columns and tables they reference are dropped further
      // down; the lot and serial keys must be gone before their tables can be dropped.
      DropForeignKey("dbo.PoDetails", "ReceivedLocationId", "dbo.Locations");
      DropForeignKey("dbo.PoDetails", "DeviceId", "dbo.Devices");
      DropForeignKey("dbo.PoDetails", "PutawayUserId", "dbo.Users");
      DropForeignKey("dbo.PoDetailLots", "PoDetailId", "dbo.PoDetails");
      DropForeignKey("dbo.PoDetailSerials", "PoDetailId", "dbo.PoDetails");
      DropIndex("dbo.PoDetails", new[] { "ReceivedLocationId" });
      DropIndex("dbo.PoDetails", new[] { "DeviceId" });
      DropIndex("dbo.PoDetails", new[] { "PutawayUserId" });
      DropIndex("dbo.PoDetailLots", new[] { "PoDetailId" });
      DropIndex("dbo.PoDetailSerials", new[] { "PoDetailId" });
      // Each row records one receipt against a detail, with its own lot or serial, quantities, and
      // who received and put it away. Deleting a PoDetail cascades to its receipts. The location,
      // cart, user and date columns are nullable, so a row can exist before putaway.
      CreateTable(
          "dbo.PoDetailReceipts",
          c => new
            {
              Id = c.Int(nullable: false, identity: true),
              PoDetailId = c.Int(nullable: false),
              LineNumber = c.Int(nullable: false),
              LotNumber = c.String(),
              SerialNumber = c.String(),
              ReceivedQuantity = c.Int(nullable: false),
              ReceivedLocationId = c.Int(),
              ReceivedCartId = c.Int(),
              ReceivedUserId = c.Int(),
              ReceivedDate = c.DateTime(),
              PutawayQuantity = c.Int(nullable: false),
              PutawayLocationId = c.Int(),
              PutawayUserId = c.Int(),
              PutawayDate = c.DateTime(),
            })
          .PrimaryKey(t => t.Id)
          .ForeignKey("dbo.PoDetails", t => t.PoDetailId, cascadeDelete: true)
          .ForeignKey("dbo.Locations", t => t.ReceivedLocationId)
          .ForeignKey("dbo.Carts", t => t.ReceivedCartId)
          .ForeignKey("dbo.Users", t => t.ReceivedUserId)
          .ForeignKey("dbo.Locations", t => t.PutawayLocationId)
          .ForeignKey("dbo.Users", t => t.PutawayUserId)
          .Index(t => t.PoDetailId)
          .Index(t => t.ReceivedLocationId)
          .Index(t => t.ReceivedCartId)
          .Index(t => t.ReceivedUserId)
          .Index(t => t.PutawayLocationId)
          .Index(t => t.PutawayUserId);
      // Sets RequireLotNumber on every item linked through ItemMasterZones to a zone with this
      // name. The IN subquery updates an item once even if it has several matching links.
      Sql(@"update ItemMasters 
                  set RequireLotNumber = 1 
                  where Id IN (select ItemMaster_Id from ItemMasterZones iz inner join Zones z on iz.Zone_Id = z.Id where z.Name = 'Contoso')");
      // Non-nullable columns added to tables that already have rows need a value for those rows;
      // Entity Framework supplies the type's default.
      AddColumn("dbo.Groups", "HideExpectedReceiveQuantity", c => c.Boolean(nullable: false));
      AddColumn("dbo.Groups", "ForceReceiveItemScan", c => c.Boolean(nullable: false));
      // Nullable, so existing headers get null until a device is assigned; the foreign key and
      // index follow once the column exists.
      AddColumn("dbo.PoHeaders", "DeviceId", c => c.Int());
      AddForeignKey("dbo.PoHeaders", "DeviceId", "dbo.Devices", "Id");
      CreateIndex("dbo.PoHeaders", "DeviceId");
      // Old group flags are removed after their replacements are added.
      DropColumn("dbo.Groups", "VerifyLotNumber");
      DropColumn("dbo.Groups", "DoQuantitySlotting");
      DropColumn("dbo.Groups", "VerifyReceivingQuantity");
      // These PoDetails columns can be dropped only because their foreign keys and indexes were
      // removed at the top.
      DropColumn("dbo.PoDetails", "ReceivedQuantity");
      DropColumn("dbo.PoDetails", "ReceivedLocationId");
      DropColumn("dbo.PoDetails", "PutawayQuantity");
      DropColumn("dbo.PoDetails", "PoCategory");
      DropColumn("dbo.PoDetails", "DeviceId");
      DropColumn("dbo.PoDetails", "ReceivedDate");
      DropColumn("dbo.PoDetails", "PutawayUserId");
      DropTable("dbo.PoDetailLots");
      DropTable("dbo.PoDetailSerials");
    }
    
    /// <summary>
    /// Reverses Up in mirror order: recreate the old tables bare, re-add columns, strip the new
    /// table's indexes and keys, drop it, then rebuild the old indexes and keys.
    /// </summary>
    public override void Down() {
      // Created without its foreign key or index; both are added at the end, once PoDetails has
      // its columns back.
      CreateTable(
          "dbo.PoDetailSerials",
          c => new
            {
              Id = c.Int(nullable: false, identity: true),
              PoDetailId = c.Int(nullable: false),
              SerialNumber = c.String(nullable: false),
            })
          .PrimaryKey(t => t.Id);
      
      CreateTable(
          "dbo.PoDetailLots",
          c => new
            {
              Id = c.Int(nullable: false, identity: true),
              PoDetailId = c.Int(nullable: false),
              LotNumber = c.String(nullable: false),
              LotReceivedQuantity = c.Int(nullable: false),
            })
          .PrimaryKey(t => t.Id);
      
      // Restored columns come back empty, since receipt data is not copied back from
      // PoDetailReceipts.
      AddColumn("dbo.PoDetails", "PutawayUserId", c => c.Int());
      AddColumn("dbo.PoDetails", "ReceivedDate", c => c.DateTime());
      AddColumn("dbo.PoDetails", "DeviceId", c => c.Int());
      AddColumn("dbo.PoDetails", "PoCategory", c => c.String());
      AddColumn("dbo.PoDetails", "PutawayQuantity", c => c.Int(nullable: false));
      AddColumn("dbo.PoDetails", "ReceivedLocationId", c => c.Int());
      AddColumn("dbo.PoDetails", "ReceivedQuantity", c => c.Int(nullable: false));
      // Restored as an integer, while the other two group columns are booleans.
      AddColumn("dbo.Groups", "VerifyReceivingQuantity", c => c.Int(nullable: false));
      AddColumn("dbo.Groups", "DoQuantitySlotting", c => c.Boolean(nullable: false));
      AddColumn("dbo.Groups", "VerifyLotNumber", c => c.Boolean(nullable: false));
      DropIndex("dbo.PoDetailReceipts", new[] { "PutawayUserId" });
      DropIndex("dbo.PoDetailReceipts", new[] { "PutawayLocationId" });
      DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedUserId" });
      DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedCartId" });
      DropIndex("dbo.PoDetailReceipts", new[] { "ReceivedLocationId" });
      DropIndex("dbo.PoDetailReceipts", new[] { "PoDetailId" });
      DropIndex("dbo.PoHeaders", new[] { "DeviceId" });
      DropForeignKey("dbo.PoDetailReceipts", "PutawayUserId", "dbo.Users");
      DropForeignKey("dbo.PoDetailReceipts", "PutawayLocationId", "dbo.Locations");
      DropForeignKey("dbo.PoDetailReceipts", "ReceivedUserId", "dbo.Users");
      DropForeignKey("dbo.PoDetailReceipts", "ReceivedCartId", "dbo.Carts");
      DropForeignKey("dbo.PoDetailReceipts", "ReceivedLocationId", "dbo.Locations");
      DropForeignKey("dbo.PoDetailReceipts", "PoDetailId", "dbo.PoDetails");
      DropForeignKey("dbo.PoHeaders", "DeviceId", "dbo.Devices");
      DropColumn("dbo.PoHeaders", "DeviceId");
      DropColumn("dbo.Groups", "ForceReceiveItemScan");
      DropColumn("dbo.Groups", "HideExpectedReceiveQuantity");
      // Dropped only after all of its indexes and foreign keys are removed above.
      DropTable("dbo.PoDetailReceipts");
      // Indexes come before foreign keys here, once every referenced column exists again.
      CreateIndex("dbo.PoDetailSerials", "PoDetailId");
      CreateIndex("dbo.PoDetailLots", "PoDetailId");
      CreateIndex("dbo.PoDetails", "PutawayUserId");
      CreateIndex("dbo.PoDetails", "DeviceId");
      CreateIndex("dbo.PoDetails", "ReceivedLocationId");
      AddForeignKey("dbo.PoDetailSerials", "PoDetailId", "dbo.PoDetails", "Id", cascadeDelete: true);
      AddForeignKey("dbo.PoDetailLots", "PoDetailId", "dbo.PoDetails", "Id", cascadeDelete: true);
      AddForeignKey("dbo.PoDetails", "PutawayUserId", "dbo.Users", "Id");
      AddForeignKey("dbo.PoDetails", "DeviceId", "dbo.Devices", "Id");
      AddForeignKey("dbo.PoDetails", "ReceivedLocationId", "dbo.Locations", "Id");
    }
  }
}

/*
 * Up adds an ItemMasterZones join table that links item masters to zones many-to-many. It also
 * adds lot number, unit of measure, multiple-item and creation-time columns, plus three group
 * option flags. Down removes all of these, dropping the indexes and foreign keys before the join
 * table. The Id and Target members identify this migration to Entity Framework.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed class Inventory : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            // The composite key on both ids blocks a duplicate item-zone pair. Cascade deletes
            // remove the pairs when either the item master or the zone is deleted.
            CreateTable(
                "dbo.ItemMasterZones",
                c => new
                    {
                        ItemMaster_Id = c.Int(nullable: false),
                        Zone_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemMaster_Id, t.Zone_Id })
                .ForeignKey("dbo.ItemMasters", t => t.ItemMaster_Id, cascadeDelete: true)
                .ForeignKey("dbo.Zones", t => t.Zone_Id, cascadeDelete: true)
                .Index(t => t.ItemMaster_Id)
                .Index(t => t.Zone_Id);
            
            // String columns added this way are nullable, so existing rows get null.
            AddColumn("dbo.OrderDetails", "LotNumber", c => c.String());
            AddColumn("dbo.Locations", "MultipleItems", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ItemMasters", "UnitOfMeasure", c => c.String());
            // CreateDateTime is non-nullable and has no default given here. The group flags below,
            // by contrast, default to false, so existing groups start with them off.
            AddColumn("dbo.Inventories", "CreateDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.Groups", "VerifyLotNumber", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "DoQuantitySlotting", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AutoCompleteOnVerify", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropIndex("dbo.ItemMasterZones", new[] { "Zone_Id" });
            DropIndex("dbo.ItemMasterZones", new[] { "ItemMaster_Id" });
            DropForeignKey("dbo.ItemMasterZones", "Zone_Id", "dbo.Zones");
            DropForeignKey("dbo.ItemMasterZones", "ItemMaster_Id", "dbo.ItemMasters");
            DropColumn("dbo.Groups", "AutoCompleteOnVerify");
            DropColumn("dbo.Groups", "DoQuantitySlotting");
            DropColumn("dbo.Groups", "VerifyLotNumber");
            DropColumn("dbo.Inventories", "CreateDateTime");
            DropColumn("dbo.ItemMasters", "UnitOfMeasure");
            DropColumn("dbo.Locations", "MultipleItems");
            DropColumn("dbo.OrderDetails", "LotNumber");
            // The join table is dropped only after its indexes and foreign keys have been removed.
            DropTable("dbo.ItemMasterZones");
        }

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
			get { return "201211202105309_Inventory"; }
		}

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
			get { return null; }
		}

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
			get { return Resources.GetString("Target"); }
		}
		
		private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(Inventory));
    }
}

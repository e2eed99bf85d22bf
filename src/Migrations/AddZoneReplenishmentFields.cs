/*
 * Replaces the ZoneItemMasters join table between Zones and ItemMasters with nullable foreign-key
 * columns on both tables, and adds the replenishment settings to Zones. Up removes the join
 * table's keys and indexes, adds the new columns, indexes and keys, then drops the table. Down
 * rebuilds the join table and undoes each step.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddZoneReplenishmentFields : DbMigration
    {
        public override void Up()
        {
            // The join table's foreign keys go first, before the indexes they use and before the
            // table itself is dropped at the end.
            DropForeignKey("dbo.ZoneItemMasters", "Zone_Id", "dbo.Zones");
            DropForeignKey("dbo.ZoneItemMasters", "ItemMaster_Id", "dbo.ItemMasters");
            DropIndex("dbo.ZoneItemMasters", new[] { "Zone_Id" });
            DropIndex("dbo.ZoneItemMasters", new[] { "ItemMaster_Id" });
            AddColumn("dbo.ItemMasters", "ReplenishmentZoneId", c => c.Int());
            AddColumn("dbo.ItemMasters", "Zone_Id", c => c.Int());
            // These two columns are non-nullable, so existing Zones rows are given a provider
            // default value here.
            AddColumn("dbo.Zones", "EnableReplenishment", c => c.Boolean(nullable: false));
            AddColumn("dbo.Zones", "ReplenishmentSize", c => c.Int(nullable: false));
            AddColumn("dbo.Zones", "ItemMaster_Id", c => c.Int());
            CreateIndex("dbo.ItemMasters", "ReplenishmentZoneId");
            CreateIndex("dbo.ItemMasters", "Zone_Id");
            CreateIndex("dbo.Zones", "ItemMaster_Id");
            // ItemMasters gets two separate keys to Zones, Zone_Id and ReplenishmentZoneId, each
            // backed by an index created above; neither cascades on delete.
            AddForeignKey("dbo.ItemMasters", "Zone_Id", "dbo.Zones", "Id");
            AddForeignKey("dbo.ItemMasters", "ReplenishmentZoneId", "dbo.Zones", "Id");
            AddForeignKey("dbo.Zones", "ItemMaster_Id", "dbo.ItemMasters", "Id");
            // Dropped last, once nothing references it.
            DropTable("dbo.ZoneItemMasters");
        }
        
        public override void Down()
        {
            // The composite primary key lets each Zone and ItemMaster pair appear only once.
            CreateTable(
                "dbo.ZoneItemMasters",
                c => new
                    {
                        Zone_Id = c.Int(nullable: false),
                        ItemMaster_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Zone_Id, t.ItemMaster_Id });
            
            // The new keys are dropped before their indexes and columns, the reverse of Up.
            DropForeignKey("dbo.Zones", "ItemMaster_Id", "dbo.ItemMasters");
            DropForeignKey("dbo.ItemMasters", "ReplenishmentZoneId", "dbo.Zones");
            DropForeignKey("dbo.ItemMasters", "Zone_Id", "dbo.Zones");
            DropIndex("dbo.Zones", new[] { "ItemMaster_Id" });
            DropIndex("dbo.ItemMasters", new[] { "Zone_Id" });
            DropIndex("dbo.ItemMasters", new[] { "ReplenishmentZoneId" });
            DropColumn("dbo.Zones", "ItemMaster_Id");
            DropColumn("dbo.Zones", "ReplenishmentSize");
            DropColumn("dbo.Zones", "EnableReplenishment");
            DropColumn("dbo.ItemMasters", "Zone_Id");
            DropColumn("dbo.ItemMasters", "ReplenishmentZoneId");
            CreateIndex("dbo.ZoneItemMasters", "ItemMaster_Id");
            CreateIndex("dbo.ZoneItemMasters", "Zone_Id");
            // These restored keys cascade, so deleting a Zone or an ItemMaster also deletes its
            // join rows.
            AddForeignKey("dbo.ZoneItemMasters", "ItemMaster_Id", "dbo.ItemMasters", "Id", cascadeDelete: true);
            AddForeignKey("dbo.ZoneItemMasters", "Zone_Id", "dbo.Zones", "Id", cascadeDelete: true);
        }
    }
}

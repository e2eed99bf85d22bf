/*
 * Gives both dbo.Locations and dbo.ItemMasters an optional PutawayZoneId that references
 * dbo.Zones, with an index on each new column. Down undoes the steps in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class PutawayZone : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Locations", "PutawayZoneId", c => c.Int());
            AddColumn("dbo.ItemMasters", "PutawayZoneId", c => c.Int());
            CreateIndex("dbo.Locations", "PutawayZoneId");
            CreateIndex("dbo.ItemMasters", "PutawayZoneId");
            // Both columns are nullable, so existing rows start with no zone and still satisfy the
            // new foreign keys.
            AddForeignKey("dbo.ItemMasters", "PutawayZoneId", "dbo.Zones", "Id");
            AddForeignKey("dbo.Locations", "PutawayZoneId", "dbo.Zones", "Id");
        }
        
        public override void Down()
        {
            // Foreign keys go first, then indexes, then columns, since SQL Server refuses to drop
            // a column still used by a constraint or index.
            DropForeignKey("dbo.Locations", "PutawayZoneId", "dbo.Zones");
            DropForeignKey("dbo.ItemMasters", "PutawayZoneId", "dbo.Zones");
            DropIndex("dbo.ItemMasters", new[] { "PutawayZoneId" });
            DropIndex("dbo.Locations", new[] { "PutawayZoneId" });
            DropColumn("dbo.ItemMasters", "PutawayZoneId");
            DropColumn("dbo.Locations", "PutawayZoneId");
        }
    }
}

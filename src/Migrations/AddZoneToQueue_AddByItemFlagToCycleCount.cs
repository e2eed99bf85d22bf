/*
 * Adds a required ByItem flag to dbo.CycleCounts and an optional, indexed ZoneId foreign key from
 * dbo.Queues to dbo.Zones.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddZoneToQueue_AddByItemFlagToCycleCount : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CycleCounts", "ByItem", c => c.Boolean(nullable: false));
            // Nullable, so existing queue rows get NULL rather than a zone.
            AddColumn("dbo.Queues", "ZoneId", c => c.Int());
            CreateIndex("dbo.Queues", "ZoneId");
            AddForeignKey("dbo.Queues", "ZoneId", "dbo.Zones", "Id");
        }
        
        public override void Down()
        {
            // The foreign key and index go first, since the column cannot be dropped while they
            // depend on it.
            DropForeignKey("dbo.Queues", "ZoneId", "dbo.Zones");
            DropIndex("dbo.Queues", new[] { "ZoneId" });
            DropColumn("dbo.Queues", "ZoneId");
            DropColumn("dbo.CycleCounts", "ByItem");
        }
    }
}

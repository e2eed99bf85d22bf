/*
 * Adds a nullable ZoneId foreign key from OrderHeaders to Zones, with its index, and a required
 * Sequence integer on Zones; Down undoes these in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class BatchZoneSequence : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "ZoneId", c => c.Int());
            AddColumn("dbo.Zones", "Sequence", c => c.Int(nullable: false));
            CreateIndex("dbo.OrderHeaders", "ZoneId");
            AddForeignKey("dbo.OrderHeaders", "ZoneId", "dbo.Zones", "Id");
        }
        
        public override void Down()
        {
            // The foreign key is removed first, before the index and column it relies on are
            // dropped.
            DropForeignKey("dbo.OrderHeaders", "ZoneId", "dbo.Zones");
            DropIndex("dbo.OrderHeaders", new[] { "ZoneId" });
            DropColumn("dbo.Zones", "Sequence");
            DropColumn("dbo.OrderHeaders", "ZoneId");
        }
    }
}

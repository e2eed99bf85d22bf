/*
 * Adds an optional link from dbo.OrderDetails to dbo.Zones as a nullable int column OverrideZoneId
 * with a foreign key and an index, and Down removes them in reverse order.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace TabletDirector.Migrations
{
    public sealed class OverrideZone : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {

            base.AddColumn("dbo.OrderDetails", "OverrideZoneId", c => c.Int());
            // The column must exist before a foreign key can be placed on it, and existing rows
            // keep null, which the constraint allows.
            base.AddForeignKey("dbo.OrderDetails", "OverrideZoneId", "dbo.Zones", "Id");
            base.CreateIndex("dbo.OrderDetails", "OverrideZoneId");
        }
        
        public override void Down()
        {
            // The index and the constraint go first because the column cannot be dropped while
            // they still depend on it.
            base.DropIndex("dbo.OrderDetails", new[] { "OverrideZoneId" });
            base.DropForeignKey("dbo.OrderDetails", "OverrideZoneId", "dbo.Zones");
            base.DropColumn("dbo.OrderDetails", "OverrideZoneId");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201301112029373_OverrideZone"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(OverrideZone));
    }
}

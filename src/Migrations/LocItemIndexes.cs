/*
 * Caps location names and item numbers at 80 characters and indexes both columns for lookups.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LocItemIndexes : DbMigration
    {
        public override void Up()
        {
			// The length cap must come before the index, since SQL Server cannot index an
			// nvarchar(max) column. The alter fails if any stored value is longer than 80
			// characters.
			AlterColumn("dbo.Locations", "Name", c => c.String(nullable: false, maxLength: 80));
			AlterColumn("dbo.ItemMasters", "ItemNumber", c => c.String(nullable: false, maxLength: 80));
			CreateIndex("dbo.Locations", "Name");
			CreateIndex("dbo.ItemMasters", "ItemNumber");
        }
        
        public override void Down()
        {
			// The indexes are dropped before the columns are widened back to unbounded strings.
			DropIndex("dbo.ItemMasters", new string[] { "ItemNumber" });
			DropIndex("dbo.Locations", new string[] { "Name" });
			AlterColumn("dbo.ItemMasters", "ItemNumber", c => c.String(nullable: false));
			AlterColumn("dbo.Locations", "Name", c => c.String(nullable: false));
        }
    }
}

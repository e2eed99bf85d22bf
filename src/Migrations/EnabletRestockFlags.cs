/*
 * Adds a non-null EnableRestock flag, defaulting to false, to both Locations and ItemMasters; Down
 * drops the two columns.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class EnabletRestockFlags : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Locations", "EnableRestock", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ItemMasters", "EnableRestock", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            // The two columns are independent of each other, so this drop order is not required.
            DropColumn("dbo.ItemMasters", "EnableRestock");
            DropColumn("dbo.Locations", "EnableRestock");
        }
    }
}

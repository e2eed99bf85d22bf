/*
 * Adds a required integer LocationConfiguration setting to AppSettings and five nullable integer
 * position columns to Locations. Down drops them all in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddLocationRangeValues : DbMigration
    {
        public override void Up()
        {
            // This column is required but has no explicit default, so existing AppSettings rows
            // depend on the provider to fill a value.
            AddColumn("dbo.AppSettings", "LocationConfiguration", c => c.Int(nullable: false));
            // All five position parts are nullable, so a location can leave any of them unset.
            AddColumn("dbo.Locations", "Aisle", c => c.Int());
            AddColumn("dbo.Locations", "Row", c => c.Int());
            AddColumn("dbo.Locations", "Bay", c => c.Int());
            AddColumn("dbo.Locations", "Tier", c => c.Int());
            AddColumn("dbo.Locations", "Slot", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Locations", "Slot");
            DropColumn("dbo.Locations", "Tier");
            DropColumn("dbo.Locations", "Bay");
            DropColumn("dbo.Locations", "Row");
            DropColumn("dbo.Locations", "Aisle");
            DropColumn("dbo.AppSettings", "LocationConfiguration");
        }
    }
}

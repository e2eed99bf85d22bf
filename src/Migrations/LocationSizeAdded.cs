/*
 * Adds a required integer Size column to Locations. Down removes it and any sizes stored in it.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class LocationSizeAdded : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Locations", "Size", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Locations", "Size");
        }
    }
}

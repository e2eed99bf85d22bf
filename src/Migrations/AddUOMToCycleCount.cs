/*
 * Adds a required integer UOM column to dbo.CycleCounts and drops it again on downgrade.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddUOMToCycleCount : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CycleCounts", "UOM", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.CycleCounts", "UOM");
        }
    }
}

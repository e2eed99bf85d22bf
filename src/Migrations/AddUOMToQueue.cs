/*
 * Adds a required integer UOM column to Queues; Down drops it, losing any values stored there.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddUOMToQueue : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Queues", "UOM", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Queues", "UOM");
        }
    }
}

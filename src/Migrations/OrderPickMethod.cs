/*
 * Adds a required integer OrderPickMethod column to OrderHeaders; Down drops it again.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class OrderPickMethod : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "OrderPickMethod", c => c.Int(nullable: false));
            // Runs after the column is added and explicitly sets every existing order header to
            // method 0.
            Sql(@"UPDATE OrderHeaders SET OrderPickMethod = 0");
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "OrderPickMethod");
        }
    }
}

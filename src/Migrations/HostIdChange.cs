/*
 * Changes non-nullable dbo.OrderDetails.HostId from int to long, and back again on downgrade.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class HostIdChange : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.OrderDetails", "HostId", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            // Narrowing to int requires every stored HostId to fit in int's range.
            AlterColumn("dbo.OrderDetails", "HostId", c => c.Int(nullable: false));
        }
    }
}

/*
 * Adds nullable OrderNumber and eCommerceStore text columns to HostMessages; Down drops them in
 * reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class HostMessagesUpdate : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HostMessages", "OrderNumber", c => c.String());
            AddColumn("dbo.HostMessages", "eCommerceStore", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping these columns discards any values stored in them.
            DropColumn("dbo.HostMessages", "eCommerceStore");
            DropColumn("dbo.HostMessages", "OrderNumber");
        }
    }
}

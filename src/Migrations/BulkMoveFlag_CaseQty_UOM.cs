/*
 * Adds three columns on upgrade: an integer setting on AppSettings, a boolean flag on Groups and a
 * text description on HistoryLogs. Downgrade drops them in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class BulkMoveFlag_CaseQty_UOM : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "AllocationLocationType", c => c.Int(nullable:false));
            AddColumn("dbo.Groups", "AllowSlottingBulkMove", c => c.Boolean(nullable:false));
            AddColumn("dbo.HistoryLogs", "ItemDescription", c => c.String());
        }
        
        public override void Down()
        {
            // Drops run in the reverse order of Up, so each step undoes its matching add.
            DropColumn("dbo.HistoryLogs", "ItemDescription");
            DropColumn("dbo.Groups", "AllowSlottingBulkMove");
            DropColumn("dbo.AppSettings", "AllocationLocationType");
        }
    }
}

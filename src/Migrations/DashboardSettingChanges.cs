/*
 * Adds four required integer columns to chart settings: BlockRows, BlockColumns, RefreshTime and
 * PageTime. Down drops the same columns in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class DashboardSettingChanges : DbMigration
    {
        public override void Up()
        {
            // Only non-null integers are enforced here, with no range or units.
            AddColumn("dbo.ChartSettings", "BlockRows", c => c.Int(nullable: false));
            AddColumn("dbo.ChartSettings", "BlockColumns", c => c.Int(nullable: false));
            AddColumn("dbo.ChartSettings", "RefreshTime", c => c.Int(nullable: false));
            AddColumn("dbo.ChartSettings", "PageTime", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ChartSettings", "PageTime");
            DropColumn("dbo.ChartSettings", "RefreshTime");
            DropColumn("dbo.ChartSettings", "BlockColumns");
            DropColumn("dbo.ChartSettings", "BlockRows");
        }
    }
}

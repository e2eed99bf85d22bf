/*
 * Adds four required string columns, Custom1 to Custom4, to dbo.ChartSettings and drops them on
 * rollback; the later DashboardCustomLines migration makes them nullable.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DashboardObjectChanges : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ChartSettings", "Custom1", c => c.String(nullable: false));
            AddColumn("dbo.ChartSettings", "Custom2", c => c.String(nullable: false));
            AddColumn("dbo.ChartSettings", "Custom3", c => c.String(nullable: false));
            AddColumn("dbo.ChartSettings", "Custom4", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse order of Up.
            DropColumn("dbo.ChartSettings", "Custom4");
            DropColumn("dbo.ChartSettings", "Custom3");
            DropColumn("dbo.ChartSettings", "Custom2");
            DropColumn("dbo.ChartSettings", "Custom1");
        }
    }
}

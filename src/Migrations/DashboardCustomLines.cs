/*
 * Relaxes the four custom string columns of dbo.ChartSettings from required to nullable, and
 * restores the NOT NULL rule on rollback. Its Id timestamp sorts after DashboardObjectChanges,
 * which created these columns as required.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DashboardCustomLines : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ChartSettings", "Custom1", c => c.String());
            AlterColumn("dbo.ChartSettings", "Custom2", c => c.String());
            AlterColumn("dbo.ChartSettings", "Custom3", c => c.String());
            AlterColumn("dbo.ChartSettings", "Custom4", c => c.String());
        }
        
        public override void Down()
        {
            // Reverting fails if any row holds NULL in one of these columns at that time.
            AlterColumn("dbo.ChartSettings", "Custom4", c => c.String(nullable: false));
            AlterColumn("dbo.ChartSettings", "Custom3", c => c.String(nullable: false));
            AlterColumn("dbo.ChartSettings", "Custom2", c => c.String(nullable: false));
            AlterColumn("dbo.ChartSettings", "Custom1", c => c.String(nullable: false));
        }
    }
}

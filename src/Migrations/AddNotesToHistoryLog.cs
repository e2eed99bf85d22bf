/*
 * Adds a nullable text column Notes to dbo.HistoryLogs on upgrade, and drops it with its data on
 * downgrade.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddNotesToHistoryLog : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HistoryLogs", "Notes", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.HistoryLogs", "Notes");
        }
    }
}

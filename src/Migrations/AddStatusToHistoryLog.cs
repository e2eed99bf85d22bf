/*
 * Adds a Status text column to HistoryLogs; Down drops it along with its stored values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddStatusToHistoryLog : DbMigration
    {
        public override void Up()
        {
            // Without arguments the column is nullable, so existing rows stay null.
            AddColumn("dbo.HistoryLogs", "Status", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.HistoryLogs", "Status");
        }
    }
}

/*
 * Adds a nullable Attributes text column to HistoryLogs, stored as non-Unicode text; Down drops it
 * along with any data it holds.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAttributesToHistoryLog : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HistoryLogs", "Attributes", c => c.String(unicode: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HistoryLogs", "Attributes");
        }
    }
}

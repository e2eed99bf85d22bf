/*
 * Adds a nullable text UOM column to the HistoryLogs table on upgrade, and drops it again on
 * downgrade.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddFieldsToHistoryLog : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.HistoryLogs", "UOM", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.HistoryLogs", "UOM");
        }
    }
}

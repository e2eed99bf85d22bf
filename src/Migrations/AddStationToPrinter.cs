/*
 * Adds a nullable Station string to Printers and a nullable PrintedDateTime to PrintMessages; Down
 * removes both in reverse order, discarding their data.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddStationToPrinter : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Printers", "Station", c => c.String());
            AddColumn("dbo.PrintMessages", "PrintedDateTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.PrintMessages", "PrintedDateTime");
            DropColumn("dbo.Printers", "Station");
        }
    }
}

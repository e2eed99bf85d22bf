/*
 * Adds a nullable string Queue column to PrintMessages; Down drops it again, discarding any values
 * stored there.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddMorePrinterFields : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.PrintMessages", "Queue", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.PrintMessages", "Queue");
        }
    }
}

/*
 * Adds a required integer PaperSize column to PrintMessages, and rollback drops it.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPageSizeToPrintMessage : DbMigration
    {
        public override void Up()
        {
            // No default is given here, so existing rows take whatever value the provider
            // supplies.
            AddColumn("dbo.PrintMessages", "PaperSize", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.PrintMessages", "PaperSize");
        }
    }
}

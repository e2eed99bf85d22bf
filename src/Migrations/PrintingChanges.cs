/*
 * Removes the LocationId link from Printers, dropping its foreign key and index before the column;
 * Down re-adds all three.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class PrintingChanges : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.Printers", "LocationId", "dbo.Locations");
            DropIndex("dbo.Printers", new[] { "LocationId" });
            DropColumn("dbo.Printers", "LocationId");
        }
        
        public override void Down()
        {
            // The values dropped in Up are gone, so a rollback cannot restore the printers' former
            // locations.
            AddColumn("dbo.Printers", "LocationId", c => c.Int(nullable: false));
            CreateIndex("dbo.Printers", "LocationId");
            AddForeignKey("dbo.Printers", "LocationId", "dbo.Locations", "Id");
        }
    }
}

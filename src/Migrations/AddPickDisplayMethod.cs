/*
 * Adds a required integer PickDisplayMethod column to the AppSettings table. Rolling back drops
 * the column and any values stored in it.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPickDisplayMethod : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "PickDisplayMethod", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "PickDisplayMethod");
        }
    }
}

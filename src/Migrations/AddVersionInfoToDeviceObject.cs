/*
 * Adds three required integer columns to dbo.Devices for the major, minor and build parts of the
 * app version, and drops them on rollback.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddVersionInfoToDeviceObject : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Devices", "AppVersionMajor", c => c.Int(nullable: false));
            AddColumn("dbo.Devices", "AppVersionMinor", c => c.Int(nullable: false));
            AddColumn("dbo.Devices", "AppVersionBuild", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of their creation in Up.
            DropColumn("dbo.Devices", "AppVersionBuild");
            DropColumn("dbo.Devices", "AppVersionMinor");
            DropColumn("dbo.Devices", "AppVersionMajor");
        }
    }
}

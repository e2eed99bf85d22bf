/*
 * Removes the DefaultUOM column from dbo.AppSettings. Downgrade restores it as a required integer
 * but does not restore its former values.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class JaredsChanges : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.AppSettings", "DefaultUOM");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AppSettings", "DefaultUOM", c => c.Int(nullable: false));
        }
    }
}

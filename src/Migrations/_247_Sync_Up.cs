/*
 * Leaves the schema unchanged both ways; running it only writes a migration history entry.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class _247_Sync_Up : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}

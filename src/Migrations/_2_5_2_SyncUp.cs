/*
 * Empty migration: Up and Down change no schema; the designer part supplies its metadata.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class _2_5_2_SyncUp : DbMigration
    {
        public override void Up()
        {

		}
        
        public override void Down()
        {
        }
    }
}

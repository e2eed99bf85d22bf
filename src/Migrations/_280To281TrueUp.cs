/*
 * Changes no schema in either direction; applying it only adds its record to the migration
 * history.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class _280To281TrueUp : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}

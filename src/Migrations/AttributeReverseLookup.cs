/*
 * Both steps are empty, so applying or reverting it changes no database schema.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AttributeReverseLookup : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}

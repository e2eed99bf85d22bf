/*
 * Up and Down are both empty, so applying or reverting this migration changes no schema.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Merge : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}

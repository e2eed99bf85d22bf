/*
 * Both Up and Down are empty, so applying or reverting this step changes no schema.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class _30To31RollUp : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}

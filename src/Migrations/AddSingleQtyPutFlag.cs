/*
 * Adds a non-nullable boolean SingleQtyPut column to Groups; Down drops it again.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSingleQtyPutFlag : DbMigration
    {
        public override void Up()
        {
            // Non-nullable, so every existing group row must receive a value.
            AddColumn("dbo.Groups", "SingleQtyPut", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "SingleQtyPut");
        }
    }
}

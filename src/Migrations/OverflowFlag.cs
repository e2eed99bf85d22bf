/*
 * Adds a non-nullable boolean HasOverflow column to OrderDetails on upgrade, and Down removes that
 * column again.
 */
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations
{
    public partial class OverflowFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderDetails", "HasOverflow", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderDetails", "HasOverflow");
        }
    }
}

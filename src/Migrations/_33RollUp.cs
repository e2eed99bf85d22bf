/*
 * Reverses the earlier decimal change: Up makes Queues.Qty a non-null int again, which drops
 * fractional parts, and Down restores decimal(18,2).
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class _33RollUp : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Queues", "Qty", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Queues", "Qty", c => c.Decimal(nullable: false, precision: 18, scale: 2));
        }
    }
}

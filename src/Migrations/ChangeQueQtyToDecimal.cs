/*
 * Changes Queues.Qty from a non-null int to decimal(18,2) so it can hold two decimal places, and
 * Down converts it back to int.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeQueQtyToDecimal : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Queues", "Qty", c => c.Decimal(nullable: false, precision: 18, scale: 2));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Queues", "Qty", c => c.Int(nullable: false));
        }
    }
}

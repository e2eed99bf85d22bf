/*
 * Adds a required PickActive flag to OrderDetails on Up and drops it, with its stored values, on
 * Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OrderDetailActive : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderDetails", "PickActive", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderDetails", "PickActive");
        }
    }
}

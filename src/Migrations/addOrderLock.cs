/*
 * Adds a non-nullable OrderLock flag to each order header row; Down drops the column together with
 * its stored values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class addOrderLock : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "OrderLock", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "OrderLock");
        }
    }
}

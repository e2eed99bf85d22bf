/*
 * Adds a nullable ShipMethod string column to dbo.OrderHeaders; Down drops it and discards any
 * values stored there.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OrderShipMethod : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "ShipMethod", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "ShipMethod");
        }
    }
}

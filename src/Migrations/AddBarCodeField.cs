/*
 * Adds a boolean flag to AppSettings and a text Barcode column to OrderHeaders, then fills Barcode
 * from OrderNumber; Down drops both columns.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBarCodeField : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "IsShipStation", c => c.Boolean(nullable: false));
            AddColumn("dbo.OrderHeaders", "Barcode", c => c.String());
            // This needs the Barcode column added above; it starts null on existing rows, so each
            // of those rows takes its OrderNumber.
            Sql("Update OrderHeaders Set Barcode = OrderNumber Where Barcode Is Null");
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "Barcode");
            DropColumn("dbo.AppSettings", "IsShipStation");
        }
    }
}

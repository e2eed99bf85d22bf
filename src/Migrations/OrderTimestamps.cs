/*
 * Adds order in-process and completed timestamps, a shipping-box LPN print method setting and a
 * printer type, and removes the pick-started timestamp; Down undoes each change in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class OrderTimestamps : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OrderTimestamps));

        string IMigrationMetadata.Id
        {
            get { return "201310012051413_OrderTimestamps"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // Returns the model snapshot stored under the resource key Target.
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            AddColumn("dbo.AppSettings", "ShippingBoxLpnPrintMethod", c => c.Int(nullable: false));
            // Both timestamps are nullable, so existing order rows get NULL here.
            AddColumn("dbo.OrderHeaders", "InProcessDateTime", c => c.DateTime());
            AddColumn("dbo.OrderHeaders", "CompletedDateTime", c => c.DateTime());
            AddColumn("dbo.Printers", "PrinterType", c => c.Int(nullable: false));
            DropColumn("dbo.OrderHeaders", "PickStartedDateTime");
        }
        
        public override void Down()
        {
            // The column comes back empty: Up dropped it without copying its values elsewhere, so
            // rolling back does not restore them.
            AddColumn("dbo.OrderHeaders", "PickStartedDateTime", c => c.DateTime());
            DropColumn("dbo.Printers", "PrinterType");
            DropColumn("dbo.OrderHeaders", "CompletedDateTime");
            DropColumn("dbo.OrderHeaders", "InProcessDateTime");
            DropColumn("dbo.AppSettings", "ShippingBoxLpnPrintMethod");
        }
    }
}

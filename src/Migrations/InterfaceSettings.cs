/*
 * Adds an on/off switch and a URL column for both a print service and a host service to
 * AppSettings, and Down drops the same four columns in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InterfaceSettings : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "EnablePrintService", c => c.Boolean(nullable: false));
            // The URL columns are left nullable, so existing settings rows get null here, while
            // the switches are non-nullable.
            AddColumn("dbo.AppSettings", "PrintServiceUrl", c => c.String());
            AddColumn("dbo.AppSettings", "EnableHostService", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "HostServiceUrl", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "HostServiceUrl");
            DropColumn("dbo.AppSettings", "EnableHostService");
            DropColumn("dbo.AppSettings", "PrintServiceUrl");
            DropColumn("dbo.AppSettings", "EnablePrintService");
        }
    }
}

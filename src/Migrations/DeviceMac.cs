/*
 * Adds a nullable string MacAddress column to Devices; Down drops it, and any stored addresses are
 * lost with it.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DeviceMac : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Devices", "MacAddress", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Devices", "MacAddress");
        }
    }
}

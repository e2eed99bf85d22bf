/*
 * Adds an optional TextColorCode text column to ColorConfigs. Rolling back drops it along with any
 * stored codes.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ColorConfigurationChanges : DbMigration
    {
        public override void Up()
        {
            // Strings default to nullable, so existing rows hold null here.
            AddColumn("dbo.ColorConfigs", "TextColorCode", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ColorConfigs", "TextColorCode");
        }
    }
}

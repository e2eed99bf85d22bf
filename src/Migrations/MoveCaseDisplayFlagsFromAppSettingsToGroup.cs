/*
 * Moves three case-display flags from dbo.AppSettings to dbo.Groups by adding new columns and
 * dropping the old ones. No values are copied, so after the upgrade every group starts at false.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MoveCaseDisplayFlagsFromAppSettingsToGroup : DbMigration
    {
        public override void Up()
        {
            // The new columns are added before the old ones are dropped, and the false defaults
            // fill in existing group rows.
            AddColumn("dbo.Groups", "CycleCountDisplayCase", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "ManageInventoryDisplayCase", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "ReplenishmentDisplayCase", c => c.Boolean(nullable: false, defaultValue: false));
            DropColumn("dbo.AppSettings", "CycleCountDisplayCase");
            DropColumn("dbo.AppSettings", "ManageInventoryDisplayCase");
            DropColumn("dbo.AppSettings", "ReplenishmentDisplayCase");
        }
        
        public override void Down()
        {
            // Down mirrors Up in reverse order and also copies nothing, so group-level settings
            // are lost and the AppSettings flags come back as false.
            AddColumn("dbo.AppSettings", "ReplenishmentDisplayCase", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.AppSettings", "ManageInventoryDisplayCase", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.AppSettings", "CycleCountDisplayCase", c => c.Boolean(nullable: false, defaultValue: false));
            DropColumn("dbo.Groups", "ReplenishmentDisplayCase");
            DropColumn("dbo.Groups", "ManageInventoryDisplayCase");
            DropColumn("dbo.Groups", "CycleCountDisplayCase");
        }
    }
}

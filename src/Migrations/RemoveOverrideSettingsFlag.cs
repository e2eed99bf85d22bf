/*
 * Up drops AllowOptionsOverride from dbo.Groups. Down recreates it as a required boolean, but the
 * values it held are not restored.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveOverrideSettingsFlag : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Groups", "AllowOptionsOverride");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Groups", "AllowOptionsOverride", c => c.Boolean(nullable: false));
        }
    }
}

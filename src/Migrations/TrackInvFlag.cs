/*
 * Up adds a required TrackInventory boolean to dbo.AppSettings and drops AllowPickOverride. Down
 * restores AllowPickOverride and removes TrackInventory, but values in dropped columns are lost.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TrackInvFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "TrackInventory", c => c.Boolean(nullable: false));
            DropColumn("dbo.AppSettings", "AllowPickOverride");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AppSettings", "AllowPickOverride", c => c.Boolean(nullable: false));
            DropColumn("dbo.AppSettings", "TrackInventory");
        }
    }
}

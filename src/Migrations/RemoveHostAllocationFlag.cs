/*
 * Drops the HostAllocation flag from AppSettings. Down recreates it as a required Boolean, but the
 * dropped values are not restored.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveHostAllocationFlag : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.AppSettings", "HostAllocation");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AppSettings", "HostAllocation", c => c.Boolean(nullable: false));
        }
    }
}

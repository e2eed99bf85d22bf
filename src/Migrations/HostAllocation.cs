/*
 * Adds a required HostAllocation flag to AppSettings in Up and removes it in Down;
 * RemoveHostAllocationFlag drops the same column again.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class HostAllocation : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "HostAllocation", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "HostAllocation");
        }
    }
}

/*
 * Adds a non-nullable boolean column SwipeVsScan to dbo.Groups on upgrade and drops it, losing its
 * values, on downgrade.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class GroupSwipeVsScan : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "SwipeVsScan", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "SwipeVsScan");
        }
    }
}

/*
 * Adds required Priority (int) and OnDevice (bool) columns to Queues, and Down drops them in
 * reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPriorityToQueObject : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Queues", "Priority", c => c.Int(nullable: false));
            AddColumn("dbo.Queues", "OnDevice", c => c.Boolean(nullable: false));
        }
        
        /// <summary>
        /// Dropping a column discards its stored values, so rolling back and applying again does
        /// not bring them back.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Queues", "OnDevice");
            DropColumn("dbo.Queues", "Priority");
        }
    }
}

/*
 * Adds a required boolean Hold column to Queues, and Down drops it together with its stored
 * values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangeQueueTable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Queues", "Hold", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Queues", "Hold");
        }
    }
}

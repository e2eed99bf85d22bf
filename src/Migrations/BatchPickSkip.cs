/*
 * Adds a required boolean AllowBatchPickSkip column to dbo.Groups in Up, and drops that column and
 * its stored values again in Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class BatchPickSkip : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "AllowBatchPickSkip", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "AllowBatchPickSkip");
        }
    }
}

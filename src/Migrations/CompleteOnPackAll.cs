/*
 * Adds a non-nullable date-time column CreateDateTime to dbo.Batches and a non-nullable Boolean
 * column CompleteOnPackAll to dbo.Groups; Down drops both, in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CompleteOnPackAll : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Batches", "CreateDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.Groups", "CompleteOnPackAll", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "CompleteOnPackAll");
            DropColumn("dbo.Batches", "CreateDateTime");
        }
    }
}

/*
 * Adds a required BatchLock flag to Batches in Up, with existing rows set to false by the default,
 * and drops it in Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddBatchLockField : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Batches", "BatchLock", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Batches", "BatchLock");
        }
    }
}

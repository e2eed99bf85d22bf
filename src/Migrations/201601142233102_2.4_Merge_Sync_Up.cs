/*
 * Adds a string column ExternalId to dbo.OrderHeaders on upgrade and drops it, with any stored
 * values, on downgrade.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class _24MergeSyncUp : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "ExternalId", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "ExternalId");
        }
    }
}

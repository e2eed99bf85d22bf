/*
 * Adds a nullable SystemDefinedField text column to OrderHeaders, and Down drops it again.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SyncUpForQuartzTables : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "SystemDefinedField", c => c.String());
        }
        
        public override void Down()
        {
            // Any values already stored in this column are lost.
            DropColumn("dbo.OrderHeaders", "SystemDefinedField");
        }
    }
}

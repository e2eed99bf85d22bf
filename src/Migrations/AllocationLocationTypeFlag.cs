/*
 * Adds the required flag UseLocationTypeForAllocation to dbo.AppSettings and removes it on
 * downgrade.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AllocationLocationTypeFlag : DbMigration
    {
        public override void Up()
        {
            // The false default gives existing rows a value for this non-null column.
            AddColumn("dbo.AppSettings", "UseLocationTypeForAllocation", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "UseLocationTypeForAllocation");
        }
    }
}

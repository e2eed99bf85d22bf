/*
 * Adds a non-null RestrictSlottingZoneMove flag to Groups, with a false default that fills
 * existing rows; Down drops the column again.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRestrictToZoneFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "RestrictSlottingZoneMove", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "RestrictSlottingZoneMove");
        }
    }
}

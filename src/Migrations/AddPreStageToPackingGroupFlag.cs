/*
 * Adds a non-nullable boolean AllowStagePrePacking column to dbo.Groups on Up and removes it on
 * Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPreStageToPackingGroupFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "AllowStagePrePacking", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Any stored flag values are lost.
            DropColumn("dbo.Groups", "AllowStagePrePacking");
        }
    }
}

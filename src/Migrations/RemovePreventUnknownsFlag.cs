/*
 * Undoes PreventUnknownsFlag's schema change: upgrade drops dbo.Groups.PreventUnknowns, and
 * downgrade re-adds it as non-nullable boolean without earlier values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemovePreventUnknownsFlag : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Groups", "PreventUnknowns");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Groups", "PreventUnknowns", c => c.Boolean(nullable: false));
        }
    }
}

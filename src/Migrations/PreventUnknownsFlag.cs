/*
 * Adds a non-nullable boolean column PreventUnknowns to dbo.Groups on upgrade; downgrade drops the
 * column and its stored values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PreventUnknownsFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "PreventUnknowns", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "PreventUnknowns");
        }
    }
}

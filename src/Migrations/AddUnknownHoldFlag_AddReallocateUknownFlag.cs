/*
 * Adds two non-nullable boolean columns, AutoSetUnknowsToHold and ReAllocateUnknowns, to
 * dbo.AppSettings; downgrade removes both.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddUnknownHoldFlag_AddReallocateUknownFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "AutoSetUnknowsToHold", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "ReAllocateUnknowns", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse of the order Up added them, so each step undoes
            // the most recent addition.
            DropColumn("dbo.AppSettings", "ReAllocateUnknowns");
            DropColumn("dbo.AppSettings", "AutoSetUnknowsToHold");
        }
    }
}

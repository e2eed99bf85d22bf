/*
 * Swaps the Groups flag AutoNextOrder for EnterPickOrder holding its inverse; Down reverses it, so
 * values survive a round trip.
 */
using System;
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations
{
    public sealed partial class AutoNextOrder : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "EnterPickOrder", c => c.Boolean(nullable: false, defaultValue: false));
            // Runs while both columns exist; T-SQL ~ flips a bit, so 1 becomes 0 and 0 becomes 1.
            Sql("UPDATE Groups SET EnterPickOrder = ~AutoNextOrder;");
            DropColumn("dbo.Groups", "AutoNextOrder");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Groups", "AutoNextOrder", c => c.Boolean(nullable: false, defaultValue: false));
            Sql("UPDATE Groups SET AutoNextOrder = ~EnterPickOrder;");
            DropColumn("dbo.Groups", "EnterPickOrder");
        }
    }
}

/*
 * Adds two required columns to dbo.AppSettings, a boolean switch and an integer algorithm value,
 * and removes them again on rollback.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddReplenishmentFlags : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "EnableAutomaticReplenishmentTasks", c => c.Boolean(nullable: false));
            AddColumn("dbo.AppSettings", "ReplenishmentAlgorithm", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse order that Up added them.
            DropColumn("dbo.AppSettings", "ReplenishmentAlgorithm");
            DropColumn("dbo.AppSettings", "EnableAutomaticReplenishmentTasks");
        }
    }
}

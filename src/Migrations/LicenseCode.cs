/*
 * Adds a license code setting and removes the compartment fill percentage setting and the per-pick
 * location.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LicenseCode : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "LicenseCode", c => c.String());
            DropColumn("dbo.AppSettings", "CompartmentFillPercent");
            DropColumn("dbo.OrderDetailPicks", "Location");
        }
        
        /// <summary>
        /// Down restores the two dropped columns empty, not their old values, and removes the
        /// license code.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.OrderDetailPicks", "Location", c => c.String());
            AddColumn("dbo.AppSettings", "CompartmentFillPercent", c => c.Int(nullable: false));
            DropColumn("dbo.AppSettings", "LicenseCode");
        }
    }
}

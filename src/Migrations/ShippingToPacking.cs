/*
 * Replaces the Groups flag EnableShipping with EnablePacking, and reverses this on downgrade.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ShippingToPacking : DbMigration
    {
        public override void Up()
        {
            // The false default fills existing rows in the non-null column, and old EnableShipping
            // values are not copied over.
            AddColumn("dbo.Groups", "EnablePacking", c => c.Boolean(nullable: false, defaultValue: false));
            DropColumn("dbo.Groups", "EnableShipping");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Groups", "EnableShipping", c => c.Boolean(nullable: false, defaultValue: false));
            DropColumn("dbo.Groups", "EnablePacking");
        }
    }
}

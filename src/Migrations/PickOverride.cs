/*
 * Adds the required boolean AllowPickLocationOverride column to dbo.Groups on Up, and removes it
 * with its data on Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PickOverride : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "AllowPickLocationOverride", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "AllowPickLocationOverride");
        }
    }
}

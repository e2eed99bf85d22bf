/*
 * Adds two boolean flags about converting to eaches, one on each order header and one on each
 * group, both defaulting to false.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Order_GroupConvertFlags : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "CanConvertToEaches", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowConvertToEaches", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse of Up's order, and their values are lost.
            DropColumn("dbo.Groups", "AllowConvertToEaches");
            DropColumn("dbo.OrderHeaders", "CanConvertToEaches");
        }
    }
}

/*
 * Adds a non-null EnableRestock flag to Groups, defaulting to false so existing rows get a value;
 * Down removes the column and its data.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddEnableRestockGroupFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "EnableRestock", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "EnableRestock");
        }
    }
}

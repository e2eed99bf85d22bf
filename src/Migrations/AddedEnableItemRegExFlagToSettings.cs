/*
 * Adds the EnableItemRegex boolean to dbo.AppSettings on Up and removes it on Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedEnableItemRegExFlagToSettings : DbMigration
    {
        public override void Up()
        {
            // The false default fills this column in existing settings rows.
            AddColumn("dbo.AppSettings", "EnableItemRegex", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "EnableItemRegex");
        }
    }
}

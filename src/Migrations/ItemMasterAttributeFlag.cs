/*
 * Adds a non-null HasAttributes flag to ItemMasters, set to false on existing rows through the
 * default; Down drops the column.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ItemMasterAttributeFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ItemMasters", "HasAttributes", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ItemMasters", "HasAttributes");
        }
    }
}

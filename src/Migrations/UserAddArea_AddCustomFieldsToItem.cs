/*
 * Adds four free-text custom fields to item masters and an optional area link to users; Down
 * removes them in reverse order.
 */
namespace TabletDirector.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UserAddArea_AddCustomFieldsToItem : DbMigration {
        /// <summary>
        /// AreaId is nullable (no area), so existing user rows keep null and the foreign key can be
        /// created.
        /// </summary>
        public override void Up() {
            // Unbounded nullable strings, so existing items get null in each new field.
            AddColumn("dbo.ItemMasters", "CustomField1", c => c.String());
            AddColumn("dbo.ItemMasters", "CustomField2", c => c.String());
            AddColumn("dbo.ItemMasters", "CustomField3", c => c.String());
            AddColumn("dbo.ItemMasters", "CustomField4", c => c.String());
            AddColumn("dbo.Users", "AreaId", c => c.Int());
            // The index on AreaId is built before the foreign key that uses the column.
            CreateIndex("dbo.Users", "AreaId");
            AddForeignKey("dbo.Users", "AreaId", "dbo.Areas", "Id");
        }
        
        public override void Down() {
            // The constraint goes first, as AreaId cannot be dropped while a foreign key still
            // uses it.
            DropForeignKey("dbo.Users", "AreaId", "dbo.Areas");
            DropIndex("dbo.Users", new[] { "AreaId" });
            DropColumn("dbo.Users", "AreaId");
            DropColumn("dbo.ItemMasters", "CustomField4");
            DropColumn("dbo.ItemMasters", "CustomField3");
            DropColumn("dbo.ItemMasters", "CustomField2");
            DropColumn("dbo.ItemMasters", "CustomField1");
        }
    }
}

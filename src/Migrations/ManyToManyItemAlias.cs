/*
 * Replaces the single alias link on each item with a join table, so an item can have many aliases
 * and an alias many items. Up drops the ItemMasters.ItemAlias_Id key, index and column, and fills
 * the new table from the alias/item pairs in ItemMetadatas. Down restores the column, index and
 * key, then drops the join table.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ManyToManyItemAlias : DbMigration
    {
        public override void Up()
        {
            // The key and index go first because the column they cover is dropped at the end of
            // Up.
            DropForeignKey("dbo.ItemMasters", "ItemAlias_Id", "dbo.ItemAlias");
            DropIndex("dbo.ItemMasters", new[] { "ItemAlias_Id" });
            CreateTable(
                "dbo.ItemAliasItemMasters",
                c => new
                    {
                        ItemAlias_Id = c.Int(nullable: false),
                        ItemMaster_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.ItemAlias_Id, t.ItemMaster_Id })
                .ForeignKey("dbo.ItemAlias", t => t.ItemAlias_Id, cascadeDelete: true)
                .ForeignKey("dbo.ItemMasters", t => t.ItemMaster_Id, cascadeDelete: true)
                .Index(t => t.ItemAlias_Id)
                .Index(t => t.ItemMaster_Id);
            // Both ids must be non-null in every ItemMetadatas row, and each pair must be unique,
            // because the two join columns form the primary key.
            Sql(@"INSERT INTO ItemAliasItemMasters (ItemAlias_Id, ItemMaster_Id)
                  SELECT ItemAliasId, ItemMaster_Id
                  FROM   ItemMetadatas");

            DropColumn("dbo.ItemMasters", "ItemAlias_Id");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ItemMasters", "ItemAlias_Id", c => c.Int());
            DropForeignKey("dbo.ItemAliasItemMasters", "ItemMaster_Id", "dbo.ItemMasters");
            DropForeignKey("dbo.ItemAliasItemMasters", "ItemAlias_Id", "dbo.ItemAlias");
            DropIndex("dbo.ItemAliasItemMasters", new[] { "ItemMaster_Id" });
            DropIndex("dbo.ItemAliasItemMasters", new[] { "ItemAlias_Id" });
            DropTable("dbo.ItemAliasItemMasters");
            CreateIndex("dbo.ItemMasters", "ItemAlias_Id");
            AddForeignKey("dbo.ItemMasters", "ItemAlias_Id", "dbo.ItemAlias", "Id");
        }
    }
}

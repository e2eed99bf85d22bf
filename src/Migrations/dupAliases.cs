/*
 * Moves alias details out of ItemAlias into a new ItemMetadatas table. Up creates that table and
 * copies each alias's description, unit, quantity and item link into it, keeping the alias Id in
 * ItemAliasId. It then adds a nullable ItemMasters.ItemAlias_Id key to ItemAlias and drops the
 * moved columns. Down adds the columns back and fills them from ItemMetadatas, then removes the
 * new table and column and restores the cascading key.
 */
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations {
    public sealed partial class dupAliases : DbMigration {
        public override void Up()
        {
            // The key and index on ItemMasterId must go before that column is dropped at the end
            // of Up.
            DropForeignKey("dbo.ItemAlias", "ItemMasterId", "dbo.ItemMasters");
            DropIndex("dbo.ItemAlias", new[] { "ItemMasterId" });
            CreateTable(
                "dbo.ItemMetadatas",
                c => new {
                    Id = c.Int(nullable: false, identity: true),
                    Description = c.String(),
                    UnitOfMeasure = c.String(),
                    Quantity = c.Int(nullable: false),
                    ItemMaster_Id = c.Int(),
                    ItemAliasId = c.Int(),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.ItemMasters", t => t.ItemMaster_Id)
                .Index(t => t.ItemMaster_Id);
            // The copy runs before the source columns are dropped. Each alias gives one row, and
            // ItemAliasId has no foreign key.
            Sql(@"INSERT INTO ItemMetadatas (ItemAliasId, Description, UnitOfMeasure, Quantity, ItemMaster_Id)
                  SELECT Id, Description, UnitOfMeasure, Quantity, ItemMasterId
                  FROM   ItemAlias");
            // The column is added as nullable, so existing items get NULL, and no data is copied
            // into it here.
            AddColumn("dbo.ItemMasters", "ItemAlias_Id", c => c.Int());
            CreateIndex("dbo.ItemMasters", "ItemAlias_Id");
            AddForeignKey("dbo.ItemMasters", "ItemAlias_Id", "dbo.ItemAlias", "Id");
            DropColumn("dbo.ItemAlias", "Description");
            DropColumn("dbo.ItemAlias", "UnitOfMeasure");
            DropColumn("dbo.ItemAlias", "Quantity");
            DropColumn("dbo.ItemAlias", "ItemMasterId");
        }
        
        public override void Down()
        {
            // Adding a non-nullable column fills existing rows with 0; the link and details are
            // then copied back from ItemMetadatas before that table is dropped.
            AddColumn("dbo.ItemAlias", "ItemMasterId", c => c.Int(nullable: false));
            AddColumn("dbo.ItemAlias", "Quantity", c => c.Int(nullable: false));
            AddColumn("dbo.ItemAlias", "UnitOfMeasure", c => c.String());
            AddColumn("dbo.ItemAlias", "Description", c => c.String());
            // Matches on the alias Id recorded in Up, and must run before ItemMetadatas is
            // dropped.
            Sql(@"UPDATE a
                  SET    a.ItemMasterId = m.ItemMaster_Id, a.Quantity = m.Quantity,
                         a.UnitOfMeasure = m.UnitOfMeasure, a.Description = m.Description
                  FROM   ItemAlias a
                  INNER JOIN ItemMetadatas m ON m.ItemAliasId = a.Id");
            DropForeignKey("dbo.ItemMasters", "ItemAlias_Id", "dbo.ItemAlias");
            DropForeignKey("dbo.ItemMetadatas", "ItemMaster_Id", "dbo.ItemMasters");
            DropIndex("dbo.ItemMetadatas", new[] { "ItemMaster_Id" });
            DropIndex("dbo.ItemMasters", new[] { "ItemAlias_Id" });
            DropColumn("dbo.ItemMasters", "ItemAlias_Id");
            DropTable("dbo.ItemMetadatas");
            CreateIndex("dbo.ItemAlias", "ItemMasterId");
            // The key is restored last, after the column holds the copied values; deleting an item
            // then also deletes its aliases.
            AddForeignKey("dbo.ItemAlias", "ItemMasterId", "dbo.ItemMasters", "Id", cascadeDelete: true);
        }
    }
}

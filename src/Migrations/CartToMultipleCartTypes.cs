/*
 * Replaces the single CartTypeId on Carts with a CartCartTypes join table, so that a cart can hold
 * many cart types. Existing links are copied into the new table before the old column is dropped.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CartToMultipleCartTypes : DbMigration
    {
        public override void Up()
        {
            // The key and index must be removed first, or dropping the column at the end of Up
            // fails.
            DropForeignKey("dbo.Carts", "CartTypeId", "dbo.CartTypes");
            DropIndex("dbo.Carts", new[] { "CartTypeId" });
            CreateTable(
                "dbo.CartCartTypes",
                c => new
                    {
                        Cart_Id = c.Int(nullable: false),
                        CartType_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.Cart_Id, t.CartType_Id })
                .ForeignKey("dbo.Carts", t => t.Cart_Id, cascadeDelete: true)
                .ForeignKey("dbo.CartTypes", t => t.CartType_Id, cascadeDelete: true)
                .Index(t => t.Cart_Id)
                .Index(t => t.CartType_Id);
            // Runs while the column still exists; carts with a null type get no row. For example,
            // cart 5 with CartTypeId 2 becomes the row (5, 2).
            Sql("Insert Into CartCartTypes (Cart_Id, CartType_Id) Select Id, CartTypeId From Carts Where CartTypeId IS NOT NULL");
            DropColumn("dbo.Carts", "CartTypeId");
        }
        
        public override void Down()
        {
            // Down restores the column empty; join-table rows are not copied back, so every cart
            // ends up with no type.
            AddColumn("dbo.Carts", "CartTypeId", c => c.Int());
            DropForeignKey("dbo.CartCartTypes", "CartType_Id", "dbo.CartTypes");
            DropForeignKey("dbo.CartCartTypes", "Cart_Id", "dbo.Carts");
            DropIndex("dbo.CartCartTypes", new[] { "CartType_Id" });
            DropIndex("dbo.CartCartTypes", new[] { "Cart_Id" });
            DropTable("dbo.CartCartTypes");
            CreateIndex("dbo.Carts", "CartTypeId");
            AddForeignKey("dbo.Carts", "CartTypeId", "dbo.CartTypes", "Id");
        }
    }
}

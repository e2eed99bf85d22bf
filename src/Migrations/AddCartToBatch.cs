/*
 * Renames the cart/cart-type join table and rebuilds its composite key in the order CartType_Id,
 * Cart_Id, then gives Batches an optional indexed link to Carts; Down undoes each step in reverse
 * order.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddCartToBatch : DbMigration
    {
        public override void Up()
        {
            RenameTable(name: "dbo.CartCartTypes", newName: "CartTypeCarts");
            // The table already carries its new name here, so the rename must run first.
            DropPrimaryKey("dbo.CartTypeCarts");
            // Plain c.Int() is nullable, so existing batches keep null and still satisfy the new
            // foreign key.
            AddColumn("dbo.Batches", "CartId", c => c.Int());
            AddPrimaryKey("dbo.CartTypeCarts", new[] { "CartType_Id", "Cart_Id" });
            CreateIndex("dbo.Batches", "CartId");
            AddForeignKey("dbo.Batches", "CartId", "dbo.Carts", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Batches", "CartId", "dbo.Carts");
            DropIndex("dbo.Batches", new[] { "CartId" });
            DropPrimaryKey("dbo.CartTypeCarts");
            DropColumn("dbo.Batches", "CartId");
            AddPrimaryKey("dbo.CartTypeCarts", new[] { "Cart_Id", "CartType_Id" });
            RenameTable(name: "dbo.CartTypeCarts", newName: "CartCartTypes");
        }
    }
}

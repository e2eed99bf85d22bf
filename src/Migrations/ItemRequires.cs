/*
 * Replaces each order detail's single cart reference with a current-cart and a previous-cart
 * reference, and adds three required flag columns to groups and item masters. Each direction
 * copies cart ids into the surviving column before dropping the old one.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ItemRequires : DbMigration
    {
        /// <summary>
        /// Order matters here: CartId is copied into CurrentCartId before its key, index and column
        /// are dropped. A row with CartId 7 ends with CurrentCartId 7 and PreviousCartId null.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.OrderDetails", "CurrentCartId", c => c.Int());
            AddColumn("dbo.OrderDetails", "PreviousCartId", c => c.Int());
            Sql("UPDATE OrderDetails SET CurrentCartId = CartId");
            DropForeignKey("dbo.OrderDetails", "CartId", "dbo.Carts");
            DropIndex("dbo.OrderDetails", new[] { "CartId" });
            AddColumn("dbo.Groups", "SlottingDefaultQuantity", c => c.Boolean(nullable: false));
            AddColumn("dbo.ItemMasters", "RequireLotNumber", c => c.Boolean(nullable: false));
            AddColumn("dbo.ItemMasters", "RequireSerialNumber", c => c.Boolean(nullable: false));
            AddForeignKey("dbo.OrderDetails", "CurrentCartId", "dbo.Carts", "Id");
            AddForeignKey("dbo.OrderDetails", "PreviousCartId", "dbo.Carts", "Id");
            CreateIndex("dbo.OrderDetails", "CurrentCartId");
            CreateIndex("dbo.OrderDetails", "PreviousCartId");
            // Drops this named constraint only when it exists, since SQL Server refuses to drop a
            // column that a foreign key still references.
            Sql(@"IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_OrderDetails_Carts_CartId')
                  ALTER TABLE OrderDetails DROP CONSTRAINT [FK_OrderDetails_Carts_CartId]");
            
            DropColumn("dbo.OrderDetails", "CartId");
        }
        
        /// <summary>
        /// CartId is refilled from CurrentCartId while that column still exists. PreviousCartId
        /// values and the three flags are lost, and the old index and key return only after the new
        /// columns are gone.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.OrderDetails", "CartId", c => c.Int());
            Sql("UPDATE OrderDetails SET CartId = CurrentCartId");
            DropIndex("dbo.OrderDetails", new[] { "PreviousCartId" });
            DropIndex("dbo.OrderDetails", new[] { "CurrentCartId" });
            DropForeignKey("dbo.OrderDetails", "PreviousCartId", "dbo.Carts");
            DropForeignKey("dbo.OrderDetails", "CurrentCartId", "dbo.Carts");
            DropColumn("dbo.ItemMasters", "RequireSerialNumber");
            DropColumn("dbo.ItemMasters", "RequireLotNumber");
            DropColumn("dbo.Groups", "SlottingDefaultQuantity");
            DropColumn("dbo.OrderDetails", "PreviousCartId");
            DropColumn("dbo.OrderDetails", "CurrentCartId");
            CreateIndex("dbo.OrderDetails", "CartId");
            AddForeignKey("dbo.OrderDetails", "CartId", "dbo.Carts", "Id");
        }
    }
}

namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RemoveAttributes : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveAttributes));
        
        string IMigrationMetadata.Id
        {
            get { return "201609271629323_RemoveAttributes]"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            DropForeignKey("dbo.Attributes", "Cart_Id", "dbo.Carts");
            DropForeignKey("dbo.Attributes", "OrderHeader_Id", "dbo.OrderHeaders");
            DropForeignKey("dbo.Attributes", "ItemMaster_Id", "dbo.ItemMasters");
            DropForeignKey("dbo.Attributes", "Inventory_Id", "dbo.Inventories");
            DropForeignKey("dbo.Attributes", "ShippingBox_Id", "dbo.ShippingBoxes");
            DropForeignKey("dbo.Attributes", "PoDetailReceipt_Id", "dbo.PoDetailReceipts");
            DropForeignKey("dbo.Attributes", "AttributeCategoryId", "dbo.AttributeCategories");
            DropForeignKey("dbo.Attributes", "CycleCount_Id", "dbo.CycleCounts");
            DropIndex("dbo.Attributes", new[] { "AttributeCategoryId" });
            DropIndex("dbo.Attributes", new[] { "Cart_Id" });
            DropIndex("dbo.Attributes", new[] { "OrderHeader_Id" });
            DropIndex("dbo.Attributes", new[] { "ItemMaster_Id" });
            DropIndex("dbo.Attributes", new[] { "Inventory_Id" });
            DropIndex("dbo.Attributes", new[] { "ShippingBox_Id" });
            DropIndex("dbo.Attributes", new[] { "PoDetailReceipt_Id" });
            DropIndex("dbo.Attributes", new[] { "CycleCount_Id" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.Attributes", "CycleCount_Id");
            CreateIndex("dbo.Attributes", "PoDetailReceipt_Id");
            CreateIndex("dbo.Attributes", "ShippingBox_Id");
            CreateIndex("dbo.Attributes", "Inventory_Id");
            CreateIndex("dbo.Attributes", "ItemMaster_Id");
            CreateIndex("dbo.Attributes", "OrderHeader_Id");
            CreateIndex("dbo.Attributes", "Cart_Id");
            CreateIndex("dbo.Attributes", "AttributeCategoryId");
            AddForeignKey("dbo.Attributes", "CycleCount_Id", "dbo.CycleCounts", "Id");
            AddForeignKey("dbo.Attributes", "AttributeCategoryId", "dbo.AttributeCategories", "Id");
            AddForeignKey("dbo.Attributes", "PoDetailReceipt_Id", "dbo.PoDetailReceipts", "Id");
            AddForeignKey("dbo.Attributes", "ShippingBox_Id", "dbo.ShippingBoxes", "Id");
            AddForeignKey("dbo.Attributes", "Inventory_Id", "dbo.Inventories", "Id");
            AddForeignKey("dbo.Attributes", "ItemMaster_Id", "dbo.ItemMasters", "Id");
            AddForeignKey("dbo.Attributes", "OrderHeader_Id", "dbo.OrderHeaders", "Id");
            AddForeignKey("dbo.Attributes", "Cart_Id", "dbo.Carts", "Id");
        }
    }
}

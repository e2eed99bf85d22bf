namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddingBaseTagObjects : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddingBaseTagObjects));

        string IMigrationMetadata.Id
        {
            get { return "201603222244187_AddingBaseTagObjects"; }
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
            CreateTable(
                "dbo.Tags",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        TagCategoryId = c.Int(nullable: false),
                        ParentId = c.Int(),
                        Value = c.String(),
                        Cart_Id = c.Int(),
                        ShippingBox_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.TagCategories", t => t.TagCategoryId)
                .ForeignKey("dbo.Carts", t => t.Cart_Id)
                .ForeignKey("dbo.ShippingBoxes", t => t.ShippingBox_Id)
                .Index(t => t.TagCategoryId)
                .Index(t => t.Cart_Id)
                .Index(t => t.ShippingBox_Id);
            
            CreateTable(
                "dbo.TagCategories",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Category = c.String(),
                        CategoryType = c.Int(nullable: false),
                        SystemField = c.Boolean(nullable: false),
                        SystemFieldType = c.Int(),
                    })
                .PrimaryKey(t => t.Id);
            
            Sql("Insert Into TagCategories (Category,CategoryType,SystemField,SystemFieldType) Values('Staging',4,'True',2);");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Tags", "ShippingBox_Id", "dbo.ShippingBoxes");
            DropForeignKey("dbo.Tags", "Cart_Id", "dbo.Carts");
            DropForeignKey("dbo.Tags", "TagCategoryId", "dbo.TagCategories");
            DropIndex("dbo.Tags", new[] { "ShippingBox_Id" });
            DropIndex("dbo.Tags", new[] { "Cart_Id" });
            DropIndex("dbo.Tags", new[] { "TagCategoryId" });
            DropTable("dbo.TagCategories");
            DropTable("dbo.Tags");
        }
    }
}

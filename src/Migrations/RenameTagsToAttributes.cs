namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RenameTagsToAttributes : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RenameTagsToAttributes));

        string IMigrationMetadata.Id
        {
            get { return "201603242003016_RenameTagsToAttributes"; }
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
            DropForeignKey("dbo.Tags", "TagCategoryId", "dbo.TagCategories");
            RenameTable(name: "dbo.Tags", newName: "Attributes");
            RenameTable(name: "dbo.TagCategories", newName: "AttributeCategories");
            RenameColumn(table: "dbo.Attributes", name: "TagCategoryId", newName: "AttributeCategoryId");
            DropIndex("dbo.Attributes", new[] { "TagCategoryId" });
            AddColumn("dbo.Attributes", "Category_Id", c => c.Int());
            AddColumn("dbo.Attributes", "Inventory_Id", c => c.Int());
            CreateIndex("dbo.Attributes", "Category_Id");
            CreateIndex("dbo.Attributes", "Inventory_Id");
            AddForeignKey("dbo.Attributes", "Inventory_Id", "dbo.Inventories", "Id");
            AddForeignKey("dbo.Attributes", "Category_Id", "dbo.AttributeCategories", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Attributes", "Category_Id", "dbo.AttributeCategories");
            DropForeignKey("dbo.Attributes", "Inventory_Id", "dbo.Inventories");
            DropIndex("dbo.Attributes", new[] { "Inventory_Id" });
            DropIndex("dbo.Attributes", new[] { "Category_Id" });
            DropColumn("dbo.Attributes", "Inventory_Id");
            DropColumn("dbo.Attributes", "Category_Id");
            RenameColumn(table: "dbo.Attributes", name: "AttributeCategoryId", newName: "TagCategoryId");
            CreateIndex("dbo.Attributes", "TagCategoryId");
            RenameTable(name: "dbo.AttributeCategories", newName: "TagCategories");
            RenameTable(name: "dbo.Attributes", newName: "Tags");
            AddForeignKey("dbo.Tags", "TagCategoryId", "dbo.TagCategories", "Id");
        }
    }
}

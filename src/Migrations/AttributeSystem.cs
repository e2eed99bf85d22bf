namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AttributeSystem : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AttributeSystem));

        string IMigrationMetadata.Id
        {
            get { return "201603281719212_AttributeSystem"; }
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
            AddColumn("dbo.Attributes", "OrderHeader_Id", c => c.Int());
            CreateIndex("dbo.Attributes", "OrderHeader_Id");
            AddForeignKey("dbo.Attributes", "OrderHeader_Id", "dbo.OrderHeaders", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Attributes", "OrderHeader_Id", "dbo.OrderHeaders");
            DropIndex("dbo.Attributes", new[] { "OrderHeader_Id" });
            DropColumn("dbo.Attributes", "OrderHeader_Id");
        }
    }
}

namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class BatchZone : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(BatchZone));
        
        string IMigrationMetadata.Id
        {
            get { return "201611231728162_BatchZone"; }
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
            AddColumn("dbo.Batches", "ZoneId", c => c.Int());
            CreateIndex("dbo.Batches", "ZoneId");
            AddForeignKey("dbo.Batches", "ZoneId", "dbo.Zones", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Batches", "ZoneId", "dbo.Zones");
            DropIndex("dbo.Batches", new[] { "ZoneId" });
            DropColumn("dbo.Batches", "ZoneId");
        }
    }
}

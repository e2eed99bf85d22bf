namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class AddedPrintQueueToPrintStation : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddedPrintQueueToPrintStation));
        
        string IMigrationMetadata.Id
        {
            get { return "201805012003571_AddedPrintQueueToPrintStation"; }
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
            AddColumn("dbo.PrintStations", "PrintQueue", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.PrintStations", "PrintQueue");
        }
    }
}

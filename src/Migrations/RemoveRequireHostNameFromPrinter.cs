namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class RemoveRequireHostNameFromPrinter : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RemoveRequireHostNameFromPrinter));
        
        string IMigrationMetadata.Id
        {
            get { return "201804051822424_RemoveRequireHostNameFromPrinter"; }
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
            AlterColumn("dbo.Printers", "HostName", c => c.String());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Printers", "HostName", c => c.String(nullable: false));
        }
    }
}

namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class PrintMessageChanges : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PrintMessageChanges));
        
        string IMigrationMetadata.Id
        {
            get { return "201804052118286_PrintMessageChanges"; }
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
            RenameColumn("dbo.PrintMessages", "Printer_Id", "PrinterId");
            RenameIndex("dbo.PrintMessages", "IX_Printer_Id", "IX_PrinterId");
            Sql(@"INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, 109, 0, 0, 0);");
        }
        
        public override void Down()
        {
            RenameIndex("dbo.PrintMessages", "IX_PrinterId", "IX_Printer_Id");
            RenameColumn("dbo.PrintMessages", "PrinterId", "Printer_Id");
        }
    }
}

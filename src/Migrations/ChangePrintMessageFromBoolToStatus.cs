namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class ChangePrintMessageFromBoolToStatus : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ChangePrintMessageFromBoolToStatus));
        
        string IMigrationMetadata.Id
        {
            get { return "201804111728350_ChangePrintMessageFromBoolToStatus"; }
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
            AddColumn("dbo.PrintMessages", "PrintStatus", c => c.Int(nullable: false));
            DropColumn("dbo.PrintMessages", "Printed");
        }
        
        public override void Down()
        {
            AddColumn("dbo.PrintMessages", "Printed", c => c.Boolean(nullable: false));
            DropColumn("dbo.PrintMessages", "PrintStatus");
        }
    }
}

namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class StartofCustomFields : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(StartofCustomFields));
        
        string IMigrationMetadata.Id
        {
            get { return "201611301933288_StartofCustomFields"; }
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
                "dbo.CustomFieldLabels",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        EntityId = c.Int(nullable: false),
                        FieldSequence = c.Int(nullable: false),
                        FieldName = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            AddColumn("dbo.OrderHeaders", "CustomField1", c => c.String());
            AddColumn("dbo.OrderHeaders", "CustomField2", c => c.String());
            AddColumn("dbo.OrderHeaders", "CustomField3", c => c.String());
            AddColumn("dbo.OrderHeaders", "CustomField4", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "CustomField4");
            DropColumn("dbo.OrderHeaders", "CustomField3");
            DropColumn("dbo.OrderHeaders", "CustomField2");
            DropColumn("dbo.OrderHeaders", "CustomField1");
            DropTable("dbo.CustomFieldLabels");
        }
    }
}

namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddDateCustomField : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddDateCustomField));
        
        string IMigrationMetadata.Id
        {
            get { return "201612071923182_AddDateCustomField"; }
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
            AddColumn("dbo.OrderHeaders", "CustomField5", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderHeaders", "CustomField5");
        }
    }
}

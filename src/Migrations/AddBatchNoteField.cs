namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddBatchNoteField : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBatchNoteField));
        
        string IMigrationMetadata.Id
        {
            get { return "201610121735497_AddBatchNoteField"; }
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
            AddColumn("dbo.Batches", "Notes", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Batches", "Notes");
        }
    }
}

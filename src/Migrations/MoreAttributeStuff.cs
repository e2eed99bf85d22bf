namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class MoreAttributeStuff : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MoreAttributeStuff));

        string IMigrationMetadata.Id
        {
            get { return "201604111836216_More Attribute Stuff"; }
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
            AddColumn("dbo.HistoryLogs", "ParentType", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.HistoryLogs", "ParentType");
        }
    }
}

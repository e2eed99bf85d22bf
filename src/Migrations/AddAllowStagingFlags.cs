namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddAllowStagingFlags : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddAllowStagingFlags));

        string IMigrationMetadata.Id
        {
            get { return "201603091909165_AddAllowStagingFlags"; }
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
            AddColumn("dbo.Groups", "AllowStageSinglePick", c => c.Boolean(nullable: false));
            AddColumn("dbo.Groups", "AllowStageBatchPick", c => c.Boolean(nullable: false));
            AddColumn("dbo.Groups", "AllowStagePacking", c => c.Boolean(nullable: false));
            Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, 104, 0, 0, 0);");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "AllowStagePacking");
            DropColumn("dbo.Groups", "AllowStageBatchPick");
            DropColumn("dbo.Groups", "AllowStageSinglePick");
        }
    }
}

/*
 * Adds a required CreateShippingLPN flag to the AppSettings table, and Down drops it again.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class PrintLPN : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PrintLPN));

        string IMigrationMetadata.Id
        {
            get { return "201309272157416_PrintLPN"; }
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
            // The false default gives each existing AppSettings row a value for the non-null
            // column, so the setting starts off.
            AddColumn("dbo.AppSettings", "CreateShippingLPN", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            // Dropping the column loses any stored setting, and reapplying Up brings it back as
            // false.
            DropColumn("dbo.AppSettings", "CreateShippingLPN");
        }
    }
}

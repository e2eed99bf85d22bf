/*
 * Adds a required integer ReportPageSize to dbo.AppSettings and fills every existing row with 15,
 * and rollback drops the column.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace TabletDirector.Migrations
{
    public sealed class ReportSettings : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            base.AddColumn("dbo.AppSettings", "ReportPageSize", c => c.Int(nullable: false));
            // This runs after AddColumn, so the column already exists. With no WHERE clause it
            // sets every AppSettings row, so each existing settings row gets a page size of 15.
            base.Sql("UPDATE AppSettings set ReportPageSize = 15");
        }
        
        public override void Down()
        {
            base.DropColumn("dbo.AppSettings", "ReportPageSize");
        }

        string IMigrationMetadata.Id
        {
            get { return "201212132140042_ReportSettings"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(ReportSettings));
    }
}

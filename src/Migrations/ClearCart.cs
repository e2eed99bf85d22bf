/*
 * Adds a required RemovePickFromCartOnOrderComplete flag to the AppSettings table, and Down
 * removes it again.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class ClearCart : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ClearCart));

        string IMigrationMetadata.Id
        {
            get { return "201309031739526_ClearCart"; }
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
            // The default of false gives every AppSettings row already present a value for the new
            // non-null column, so the flag starts off.
            AddColumn("dbo.AppSettings", "RemovePickFromCartOnOrderComplete", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            // Dropping the column discards each row's stored flag, and Up restores it only as
            // false.
            DropColumn("dbo.AppSettings", "RemovePickFromCartOnOrderComplete");
        }
    }
}

/*
 * An Entity Framework code-first migration that adds nullable note and timestamp columns to order
 * details, order headers and app settings, and Down drops the same six columns in reverse order.
 * Its Id's timestamp prefix sorts it before Cleanup1 in EF's migration ordering.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class OrderDownload : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OrderDownload));

        string IMigrationMetadata.Id
        {
            get { return "201302192251210_OrderDownload"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // The snapshot is read by name from the resource file embedded for this class.
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            // Columns declared with c.String() and c.DateTime() without nullable: false are
            // nullable, so existing rows get NULL and no default value is needed.
            AddColumn("dbo.OrderDetails", "Notes", c => c.String());
            AddColumn("dbo.OrderHeaders", "ShipDateTime", c => c.DateTime());
            AddColumn("dbo.OrderHeaders", "PickStartedDateTime", c => c.DateTime());
            AddColumn("dbo.OrderHeaders", "Notes", c => c.String());
            AddColumn("dbo.AppSettings", "LastOrderPullTime", c => c.DateTime());
            AddColumn("dbo.AppSettings", "LastItemPullTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "LastItemPullTime");
            DropColumn("dbo.AppSettings", "LastOrderPullTime");
            DropColumn("dbo.OrderHeaders", "Notes");
            DropColumn("dbo.OrderHeaders", "PickStartedDateTime");
            DropColumn("dbo.OrderHeaders", "ShipDateTime");
            DropColumn("dbo.OrderDetails", "Notes");
        }
    }
}

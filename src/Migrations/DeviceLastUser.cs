/*
 * Adds a nullable text column StopNumber to dbo.OrderHeaders and LastUserName to dbo.Devices, and
 * drops both on rollback. Entity Framework reads Id and Target through IMigrationMetadata to order
 * this migration and to compare against the stored model.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace TabletDirector.Migrations
{
    public sealed class DeviceLastUser : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            
            // These string columns are nullable, so existing rows get null and need no default
            // value.
            base.AddColumn("dbo.OrderHeaders", "StopNumber", c => c.String());
            base.AddColumn("dbo.Devices", "LastUserName", c => c.String());
        }
        
        public override void Down()
        {
            base.DropColumn("dbo.Devices", "LastUserName");
            base.DropColumn("dbo.OrderHeaders", "StopNumber");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201301212228226_DeviceLastUser"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(DeviceLastUser));
    }
}

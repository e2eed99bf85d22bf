/*
 * Removes the Devices links to CartTypes and Zones along with the CartCompartments Cube column,
 * and adds a required CreateDateTime to OrderHeaders. Up drops constraints first, then indexes,
 * then columns, because SQL Server refuses to drop a column still referenced by a constraint or
 * index.
 */
using System;
using System.Data.Entity.Migrations;
    
namespace TabletDirector.Migrations
{
    public partial class CleanUpDevice : DbMigration
    {
        public override void Up()
        {
            // Drops the Devices foreign keys under either naming pattern, each only where
            // object_id finds it, so databases whose constraints carry either name are handled.
            Sql(@"IF object_id(N'[FK_Devices_CartTypes]', N'F') IS NOT NULL
                    ALTER TABLE [Devices] DROP CONSTRAINT [FK_Devices_CartTypes]
                  IF object_id(N'[FK_Devices_Zones]', N'F') IS NOT NULL
                    ALTER TABLE [Devices] DROP CONSTRAINT [FK_Devices_Zones]
                  IF object_id(N'[FK_dbo.Devices_dbo.Zones_ZoneId]', N'F') IS NOT NULL
                    ALTER TABLE [Devices] DROP CONSTRAINT [FK_dbo.Devices_dbo.Zones_ZoneId]
                  IF object_id(N'[FK_dbo.Devices_dbo.CartTypes_CartTypeId]', N'F') IS NOT NULL
                    ALTER TABLE [Devices] DROP CONSTRAINT [FK_dbo.Devices_dbo.CartTypes_CartTypeId]");
            DropForeignKey("dbo.Devices", "CartTypeId", "dbo.CartTypes");
            DropForeignKey("dbo.Devices", "ZoneId", "dbo.Zones");
            DropIndex("dbo.Devices", new[] { "CartTypeId" });
            DropIndex("dbo.Devices", new[] { "ZoneId" });
            AddColumn("dbo.OrderHeaders", "CreateDateTime", c => c.DateTime(nullable: false));
            DropColumn("dbo.CartCompartments", "Cube");
            DropColumn("dbo.Devices", "ZoneId");
            DropColumn("dbo.Devices", "CartTypeId");
        }
        
        /// <summary>
        /// Restores the schema but not the dropped values; indexes and foreign keys are rebuilt
        /// only after their columns are re-added.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Devices", "CartTypeId", c => c.Int(nullable: false));
            AddColumn("dbo.Devices", "ZoneId", c => c.Int(nullable: false));
            AddColumn("dbo.CartCompartments", "Cube", c => c.Single(nullable: false));
            DropColumn("dbo.OrderHeaders", "CreateDateTime");
            CreateIndex("dbo.Devices", "ZoneId");
            CreateIndex("dbo.Devices", "CartTypeId");
            AddForeignKey("dbo.Devices", "ZoneId", "dbo.Zones", "Id");
            AddForeignKey("dbo.Devices", "CartTypeId", "dbo.CartTypes", "Id");
        }
    }
}

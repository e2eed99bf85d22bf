/*
 * An Entity Framework code-first migration that detaches orders from devices. Up removes the
 * DeviceId column of OrderHeaders and the UserDevices join table, along with their keys and
 * indexes, and Down rebuilds them in reverse order. The metadata members supply the Id, whose
 * timestamp prefix EF sorts migrations by, and the model snapshot stored in this class's
 * resources.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class Cleanup1 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Cleanup1));

        string IMigrationMetadata.Id
        {
            get { return "201304031450487_Cleanup1"; }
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
            // Foreign keys are dropped first, because SQL Server refuses to drop an index or
            // column that a constraint still depends on.
            DropForeignKey("dbo.OrderHeaders", "DeviceId", "dbo.Devices");
            DropForeignKey("dbo.UserDevices", "User_Id", "dbo.Users");
            DropForeignKey("dbo.UserDevices", "Device_Id", "dbo.Devices");
            // This runs only when sys.foreign_keys lists a constraint with this exact name, so a
            // database without one passes through this step unchanged.
            Sql("IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_OrderHeaders_Devices_DeviceId')\r\n                  ALTER TABLE OrderHeaders DROP CONSTRAINT [FK_OrderHeaders_Devices_DeviceId]");
            DropIndex("dbo.OrderHeaders", new[] { "DeviceId" });
            DropIndex("dbo.UserDevices", new[] { "User_Id" });
            DropIndex("dbo.UserDevices", new[] { "Device_Id" });
            // This comes after its index is dropped, since the index would otherwise block
            // removing the column.
            DropColumn("dbo.OrderHeaders", "DeviceId");
            DropTable("dbo.UserDevices");
        }
        
        public override void Down()
        {
            // Tables and columns are created before the indexes and foreign keys that refer to
            // them.
            CreateTable(
                "dbo.UserDevices",
                c => new
                    {
                        User_Id = c.Int(nullable: false),
                        Device_Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.User_Id, t.Device_Id });
            
            AddColumn("dbo.OrderHeaders", "DeviceId", c => c.Int(nullable: false));
            CreateIndex("dbo.UserDevices", "Device_Id");
            CreateIndex("dbo.UserDevices", "User_Id");
            CreateIndex("dbo.OrderHeaders", "DeviceId");
            AddForeignKey("dbo.UserDevices", "Device_Id", "dbo.Devices", "Id", cascadeDelete: true);
            AddForeignKey("dbo.UserDevices", "User_Id", "dbo.Users", "Id", cascadeDelete: true);
            AddForeignKey("dbo.OrderHeaders", "DeviceId", "dbo.Devices", "Id");
        }
    }
}

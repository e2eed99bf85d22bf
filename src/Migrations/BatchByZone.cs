/*
 * Removes the DeviceId link from Batches to Devices on upgrade, and restores the column, index and
 * foreign key on downgrade.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class BatchByZone : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.Batches", "DeviceId", "dbo.Devices");
            
            // Drops a constraint under this name only if it exists, and before the column, which
            // cannot be dropped while constrained.
            Sql(@"IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_Batches_Devices_DeviceId')
                  ALTER TABLE Batches DROP CONSTRAINT [FK_Batches_Devices_DeviceId]");
            DropIndex("dbo.Batches", new[] { "DeviceId" });
            DropColumn("dbo.Batches", "DeviceId");
        }
        
        public override void Down()
        {
            // Old DeviceId values are lost, so every existing row gets null here.
            AddColumn("dbo.Batches", "DeviceId", c => c.Int());
            CreateIndex("dbo.Batches", "DeviceId");
            AddForeignKey("dbo.Batches", "DeviceId", "dbo.Devices", "Id");
        }
    }
}

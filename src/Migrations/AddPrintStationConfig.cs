/*
 * Creates a PrintStations table whose rows each reference two printers, lets each device point at
 * one station, and seeds one HostTriggers row. Down reverses the schema steps but leaves the
 * seeded row in place.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPrintStationConfig : DbMigration
    {
        public override void Up()
        {
            // Both printer columns are non-nullable with foreign keys, so every station row needs
            // two existing Printers ids.
            CreateTable(
                "dbo.PrintStations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                        Printer1Id = c.Int(nullable: false),
                        Printer2Id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Printers", t => t.Printer1Id)
                .ForeignKey("dbo.Printers", t => t.Printer2Id)
                .Index(t => t.Printer1Id)
                .Index(t => t.Printer2Id);
            
            // Nullable, so existing devices stay valid with no station; the index and foreign key
            // can only be added once the column exists.
            AddColumn("dbo.Devices", "PrintStationId", c => c.Int());
            CreateIndex("dbo.Devices", "PrintStationId");
            AddForeignKey("dbo.Devices", "PrintStationId", "dbo.PrintStations", "Id");
            // Down has no matching delete, so rolling back and reapplying inserts a second
            // identical row.
            Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, 108, 0, 0, 0);");
        }
        
        public override void Down()
        {
            // Foreign keys go first, then indexes, then the column and the table, because the
            // database will not drop objects that are still referenced.
            DropForeignKey("dbo.Devices", "PrintStationId", "dbo.PrintStations");
            DropForeignKey("dbo.PrintStations", "Printer2Id", "dbo.Printers");
            DropForeignKey("dbo.PrintStations", "Printer1Id", "dbo.Printers");
            DropIndex("dbo.PrintStations", new[] { "Printer2Id" });
            DropIndex("dbo.PrintStations", new[] { "Printer1Id" });
            DropIndex("dbo.Devices", new[] { "PrintStationId" });
            DropColumn("dbo.Devices", "PrintStationId");
            DropTable("dbo.PrintStations");
        }
    }
}

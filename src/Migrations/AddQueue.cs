/*
 * Creates the Queues table that the other migrations here alter, and Down removes it.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddQueue : DbMigration
    {
        public override void Up()
        {
            // Id is an identity key filled in by the database. DeviceId, LocationId and
            // OrderDetailId are required, and each gets a foreign key and an index; without
            // cascade delete, deleting a referenced device, location or order detail does not
            // delete its queue rows. State starts out nullable, while ErrorCode, ResponseDateTime
            // and TimeOut are required; Uri, Json, Image and Response allow null.
            CreateTable(
                "dbo.Queues",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DeviceId = c.Int(nullable: false),
                        LocationId = c.Int(nullable: false),
                        OrderDetailId = c.Int(nullable: false),
                        State = c.Int(),
                        Uri = c.String(),
                        Json = c.String(),
                        Image = c.Binary(),
                        Response = c.String(),
                        ErrorCode = c.Int(nullable: false),
                        ResponseDateTime = c.DateTime(nullable: false),
                        TimeOut = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Devices", t => t.DeviceId, cascadeDelete: false)
                .ForeignKey("dbo.Locations", t => t.LocationId, cascadeDelete: false)
                .ForeignKey("dbo.OrderDetails", t => t.OrderDetailId, cascadeDelete: false)
                .Index(t => t.DeviceId)
                .Index(t => t.LocationId)
                .Index(t => t.OrderDetailId);
            
        }
        
        /// <summary>
        /// Undoes Up in reverse: foreign keys first, then indexes, then the table, which discards
        /// all stored queue data.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.Queues", "OrderDetailId", "dbo.OrderDetails");
            DropForeignKey("dbo.Queues", "LocationId", "dbo.Locations");
            DropForeignKey("dbo.Queues", "DeviceId", "dbo.Devices");
            DropIndex("dbo.Queues", new[] { "OrderDetailId" });
            DropIndex("dbo.Queues", new[] { "LocationId" });
            DropIndex("dbo.Queues", new[] { "DeviceId" });
            DropTable("dbo.Queues");
        }
    }
}

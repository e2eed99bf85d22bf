/*
 * Adds two tables to the database schema and removes them again. One is a history log table whose
 * columns hold a message's fields under a Message_ prefix. The other is a print message table with
 * an optional foreign key to the printers table, which must already exist when Up runs. Down
 * undoes Up in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class HistoryLogChanges : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key. The two DateTime columns and Message_Order are
            // non-nullable, so every row must supply them, while each string column accepts null.
            CreateTable(
                "dbo.HistoryLogs",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Message_Identifier = c.String(),
                        Message_DateTimeCreated = c.DateTime(nullable: false),
                        Message_EquipmentID = c.String(),
                        Message_AdditionalInfo = c.String(),
                        Message_Description = c.String(),
                        Message_Machine = c.String(),
                        Message_StackTrace = c.String(),
                        Message_Status = c.String(),
                        Message_Title = c.String(),
                        Message_Type = c.String(),
                        Message_Username = c.String(),
                        Message_Color = c.String(),
                        Message_BackgroundColor = c.String(),
                        Message_TimeDisplayed = c.DateTime(nullable: false),
                        Message_Order = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Printer_Id and attemptNumber are nullable, so a print message can exist without a
            // printer. The index on Printer_Id backs its foreign key.
            CreateTable(
                "dbo.PrintMessages",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        DateCreated = c.DateTime(nullable: false),
                        TestOrderID = c.String(),
                        PrintLabID = c.String(),
                        PrintStatus = c.String(),
                        ReasonCode = c.String(),
                        ReasonDesc = c.String(),
                        DateUpdated = c.DateTime(nullable: false),
                        attemptNumber = c.Int(),
                        Printer_Id = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Printers", t => t.Printer_Id)
                .Index(t => t.Printer_Id);
            
        }
        
        public override void Down()
        {
            // The constraint and index are removed before their table is dropped.
            DropForeignKey("dbo.PrintMessages", "Printer_Id", "dbo.Printers");
            DropIndex("dbo.PrintMessages", new[] { "Printer_Id" });
            DropTable("dbo.PrintMessages");
            DropTable("dbo.HistoryLogs");
        }
    }
}

/*
 * Extends the item, inventory, shipping box, printer and print message tables with cost,
 * timestamp, activity, size, location and document fields. It also swaps the print message
 * Document and OrderNumber columns for DocumentData, DocumentType, ReferenceNumber and custom
 * fields. Down undoes the steps in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AgingFieldsAndOtherDatabaseFields : DbMigration
    {
        public override void Up()
        {
            // These columns are non-nullable, so rows already in each table must get a value when
            // the column is added. A precision of 18 with scale 6 leaves 12 digits before the
            // point, so 123.4567891 is stored as 123.456789.
            AddColumn("dbo.ItemMasters", "UnitCost", c => c.Decimal(nullable: false, precision: 18, scale: 6));
            AddColumn("dbo.ItemMasters", "CreateDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.ItemMasters", "UpdatedDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.ItemMasters", "LastPickedDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.ItemMasters", "IsActive", c => c.Boolean(nullable: false));
            AddColumn("dbo.Inventories", "UpdatedDateTime", c => c.DateTime(nullable: false));
            AddColumn("dbo.ShippingBoxes", "BoxWeight", c => c.Decimal(nullable: false, precision: 18, scale: 6));
            AddColumn("dbo.ShippingBoxes", "BoxSize", c => c.String());
            // LocationId is nullable, so existing printers can stay without a location. The column
            // must exist before the index and the foreign key that follow can be created on it.
            AddColumn("dbo.Printers", "LocationId", c => c.Int());
            AddColumn("dbo.PrintMessages", "Printed", c => c.Boolean(nullable: false));
            AddColumn("dbo.PrintMessages", "DocumentData", c => c.String());
            AddColumn("dbo.PrintMessages", "DocumentType", c => c.Int(nullable: false));
            AddColumn("dbo.PrintMessages", "ReferenceNumber", c => c.String());
            AddColumn("dbo.PrintMessages", "CustomField1", c => c.String());
            AddColumn("dbo.PrintMessages", "CustomField2", c => c.String());
            AddColumn("dbo.PrintMessages", "CustomField3", c => c.String());
            AddColumn("dbo.PrintMessages", "CustomField4", c => c.String());
            AddColumn("dbo.PrintMessages", "CustomField5", c => c.DateTime());
            CreateIndex("dbo.Printers", "LocationId");
            // Once this constraint exists, any non-null printer LocationId must match an existing
            // location Id.
            AddForeignKey("dbo.Printers", "LocationId", "dbo.Locations", "Id");
            // The contents of Document and OrderNumber are dropped here without being copied into
            // the new columns. Down re-adds both columns empty.
            DropColumn("dbo.PrintMessages", "Document");
            DropColumn("dbo.PrintMessages", "OrderNumber");
        }
        
        public override void Down()
        {
            AddColumn("dbo.PrintMessages", "OrderNumber", c => c.String());
            AddColumn("dbo.PrintMessages", "Document", c => c.String());
            // The foreign key is dropped before the index and the LocationId column it depends on,
            // because the column cannot be dropped while the constraint references it.
            DropForeignKey("dbo.Printers", "LocationId", "dbo.Locations");
            DropIndex("dbo.Printers", new[] { "LocationId" });
            DropColumn("dbo.PrintMessages", "CustomField5");
            DropColumn("dbo.PrintMessages", "CustomField4");
            DropColumn("dbo.PrintMessages", "CustomField3");
            DropColumn("dbo.PrintMessages", "CustomField2");
            DropColumn("dbo.PrintMessages", "CustomField1");
            DropColumn("dbo.PrintMessages", "ReferenceNumber");
            DropColumn("dbo.PrintMessages", "DocumentType");
            DropColumn("dbo.PrintMessages", "DocumentData");
            DropColumn("dbo.PrintMessages", "Printed");
            DropColumn("dbo.Printers", "LocationId");
            DropColumn("dbo.ShippingBoxes", "BoxSize");
            DropColumn("dbo.ShippingBoxes", "BoxWeight");
            DropColumn("dbo.Inventories", "UpdatedDateTime");
            DropColumn("dbo.ItemMasters", "IsActive");
            DropColumn("dbo.ItemMasters", "LastPickedDateTime");
            DropColumn("dbo.ItemMasters", "UpdatedDateTime");
            DropColumn("dbo.ItemMasters", "CreateDateTime");
            DropColumn("dbo.ItemMasters", "UnitCost");
        }
    }
}

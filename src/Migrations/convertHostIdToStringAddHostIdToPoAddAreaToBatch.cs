/*
 * Adds an optional area link to batches, plus host identifiers and custom fields to purchase-order
 * tables, and turns OrderDetails.HostId into text; Down undoes each step in reverse.
 */
namespace TabletDirector.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class convertHostIdToStringAddHostIdToPoAddAreaToBatch : DbMigration {
        public override void Up() {
            AddColumn("dbo.Batches", "AreaId", c => c.Int());
            AddColumn("dbo.PoDetails", "HostId", c => c.String());
            AddColumn("dbo.PoHeaders", "HostId", c => c.String());
            AddColumn("dbo.PoHeaders", "CustomField1", c => c.String());
            AddColumn("dbo.PoHeaders", "CustomField2", c => c.String());
            AddColumn("dbo.PoHeaders", "CustomField3", c => c.String());
            AddColumn("dbo.PoHeaders", "CustomField4", c => c.String());
            // Unlike the four string fields, the fifth custom field holds a nullable date.
            AddColumn("dbo.PoHeaders", "CustomField5", c => c.DateTime());
            // HostId becomes nullable text, so an existing value such as 42 is kept as "42".
            AlterColumn("dbo.OrderDetails", "HostId", c => c.String());
            CreateIndex("dbo.Batches", "AreaId");
            // Existing batches keep a null AreaId (no area), so adding this constraint succeeds.
            AddForeignKey("dbo.Batches", "AreaId", "dbo.Areas", "Id");
        }
        
        public override void Down() {
            // The constraint and index go before the column, since AreaId cannot be dropped while
            // they use it.
            DropForeignKey("dbo.Batches", "AreaId", "dbo.Areas");
            DropIndex("dbo.Batches", new[] { "AreaId" });
            // Reverting needs every HostId to be numeric and non-null, or the conversion back to
            // long fails.
            AlterColumn("dbo.OrderDetails", "HostId", c => c.Long(nullable: false));
            DropColumn("dbo.PoHeaders", "CustomField5");
            DropColumn("dbo.PoHeaders", "CustomField4");
            DropColumn("dbo.PoHeaders", "CustomField3");
            DropColumn("dbo.PoHeaders", "CustomField2");
            DropColumn("dbo.PoHeaders", "CustomField1");
            DropColumn("dbo.PoHeaders", "HostId");
            DropColumn("dbo.PoDetails", "HostId");
            DropColumn("dbo.Batches", "AreaId");
        }
    }
}

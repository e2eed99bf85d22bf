/*
 * Extends the schema for unit-of-measure support. On upgrade it adds unit settings and display
 * flags to AppSettings, per-item case and pallet quantities and labels to ItemMasters, and integer
 * unit columns to the order and purchase-order detail tables. It also adds five custom text fields
 * to HistoryLogs and then inserts one HostTriggers row after all the column changes. Downgrade
 * drops the same columns table by table.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class CaseQtyStart : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "MultipleUOM", c => c.Boolean(nullable:false));
            AddColumn("dbo.AppSettings", "DefaultUOM", c => c.Int(nullable:false));
            AddColumn("dbo.AppSettings", "CycleCountDisplayCase", c => c.Boolean(nullable:false));
            AddColumn("dbo.AppSettings", "ManageInventoryDisplayCase", c => c.Boolean(nullable:false));
            AddColumn("dbo.AppSettings", "ReplenishmentDisplayCase", c => c.Boolean(nullable:false));
            
            // CaseQuantity and PalletQuantity are nullable integers, so existing item rows can be
            // left null instead of needing a value.
            AddColumn("dbo.ItemMasters", "CaseQuantity", c => c.Int());
            AddColumn("dbo.ItemMasters", "PalletQuantity", c => c.Int());
            AddColumn("dbo.ItemMasters", "EachUnitLabel", c => c.String());
            AddColumn("dbo.ItemMasters", "CaseUnitLabel", c => c.String());
            AddColumn("dbo.ItemMasters", "PalletUnitLabel", c => c.String());

            // The detail tables store their unit as a non-nullable integer, unlike the text UOM
            // column that HistoryLogs gets in another migration.
            AddColumn("dbo.OrderDetails", "UnitOfMeasure", c => c.Int(nullable:false));

            AddColumn("dbo.PoDetailReceipts", "UOM", c => c.Int(nullable:false));
            AddColumn("dbo.PoDetails", "UOM", c => c.Int(nullable:false));

            AddColumn("dbo.HistoryLogs", "CustomField1", c => c.String());
            AddColumn("dbo.HistoryLogs", "CustomField2", c => c.String());
            AddColumn("dbo.HistoryLogs", "CustomField3", c => c.String());
            AddColumn("dbo.HistoryLogs", "CustomField4", c => c.String());
            AddColumn("dbo.HistoryLogs", "CustomField5", c => c.String());

            // Inserts a single HostTriggers row with TriggerType 105 and every other listed field
            // set to 0, after all the column changes in this Up.
            Sql(@"INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0,105,0,0,0)");
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of Up, grouped by table, so each drop
            // undoes its matching add.
            DropColumn("dbo.HistoryLogs", "CustomField5");
            DropColumn("dbo.HistoryLogs", "CustomField4");
            DropColumn("dbo.HistoryLogs", "CustomField3");
            DropColumn("dbo.HistoryLogs", "CustomField2");
            DropColumn("dbo.HistoryLogs", "CustomField1");

            DropColumn("dbo.PoDetails", "UOM");
            DropColumn("dbo.PoDetailReceipts", "UOM");

            DropColumn("dbo.OrderDetails", "UnitOfMeasure");

            DropColumn("dbo.ItemMasters", "PalletUnitLabel");
            DropColumn("dbo.ItemMasters", "CaseUnitLabel");
            DropColumn("dbo.ItemMasters", "EachUnitLabel");
            DropColumn("dbo.ItemMasters", "PalletQuantity");
            DropColumn("dbo.ItemMasters", "CaseQuantity");

            DropColumn("dbo.AppSettings", "ReplenishmentDisplayCase");
            DropColumn("dbo.AppSettings", "ManageInventoryDisplayCase");
            DropColumn("dbo.AppSettings", "CycleCountDisplayCase");
            DropColumn("dbo.AppSettings", "DefaultUOM");
            DropColumn("dbo.AppSettings", "MultipleUOM");
        }
    }
}

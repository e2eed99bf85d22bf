/*
 * Converts letter-coded type and status columns to integer columns. Up adds the new int columns,
 * copies each known letter code into its number, empties the batch and order tables, and retypes
 * the remaining status columns to int. It drops the old string columns last. Down runs the same
 * steps in reverse and maps the integers back to letters. The order of these steps matters,
 * because each mapping reads a column that a later step drops.
 */
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations
{
    public partial class EF5Conversion : DbMigration
    {
        public override void Up()
        {
            // The new integer columns are added before any data update, because the UPDATE
            // statements below write into them while the old letter-code columns still exist.
            AddColumn("dbo.OrderHeaders", "OrderStatus", c => c.Int(nullable: false));
            AddColumn("dbo.Locations", "LocType", c => c.Int(nullable: false));
            AddColumn("dbo.ItemSlots", "SlotType", c => c.Int(nullable: false));
            AddColumn("dbo.ItemSlots", "SlotStatus", c => c.Int(nullable: false));

            // Update data
            Sql("UPDATE Locations SET LocType = 0 WHERE LocationType = 'R'");
            // Each letter code maps to one integer, so a location with LocationType 'P' ends with
            // LocType 1. These updates leave rows with any other code untouched.
            Sql("UPDATE Locations SET LocType = 1 WHERE LocationType = 'P'");
            Sql("UPDATE Locations SET LocType = 2 WHERE LocationType = 'S'");
            Sql("UPDATE Locations SET LocType = 3 WHERE LocationType = 'H'");

            Sql("UPDATE ItemSlots SET SlotType = 0 WHERE Type = 'A'");
            Sql("UPDATE ItemSlots SET SlotType = 1 WHERE Type = 'B'");
            Sql("UPDATE ItemSlots SET SlotType = 2 WHERE Type = 'C'");
            Sql("UPDATE ItemSlots SET SlotType = 3 WHERE Type = 'D'");

            // Slot status has three codes, E, P and F, which map to 0 through 2.
            Sql("UPDATE ItemSlots SET SlotStatus = 0 WHERE Status = 'E'");
            Sql("UPDATE ItemSlots SET SlotStatus = 1 WHERE Status = 'P'");
            Sql("UPDATE ItemSlots SET SlotStatus = 2 WHERE Status = 'F'");

            // Drop all batch and order data and start over to avoid creating orphans.
            Sql("DELETE FROM Batches");
            // Location references to order headers are cleared before OrderHeaders is emptied, so
            // no location is left pointing at a deleted header.
            Sql("UPDATE Locations SET OrderHeaderId = NULL WHERE OrderHeaderId IS NOT NULL");
            Sql("DELETE FROM OrderHeaders");

            // These status columns are retyped to int only after the order and batch data is
            // removed, and no letter-to-number mapping is run for them.
            AlterColumn("dbo.OrderDetails", "Status", c => c.Int(nullable: false));
            AlterColumn("dbo.OrderDetails", "PrePickStatus", c => c.Int(nullable: false));
            AlterColumn("dbo.OrderDetails", "VerifyStatus", c => c.Int(nullable: false));
            AlterColumn("dbo.Batches", "Status", c => c.Int(nullable: false));
            // The old string columns are dropped last, after every mapping above has read them.
            DropColumn("dbo.OrderHeaders", "Status");
            DropColumn("dbo.Locations", "LocationType");
            DropColumn("dbo.ItemSlots", "Type");
            DropColumn("dbo.ItemSlots", "Status");
        }
        
        public override void Down()
        {
            // Down adds the string columns back first so the reverse mappings can read the integer
            // columns before those are dropped; for example, SlotType 2 becomes Type 'C'.
            AddColumn("dbo.ItemSlots", "Status", c => c.String());
            AddColumn("dbo.ItemSlots", "Type", c => c.String());
            AddColumn("dbo.Locations", "LocationType", c => c.String());
            AddColumn("dbo.OrderHeaders", "Status", c => c.String());

            Sql("UPDATE Locations SET LocationType = 'R' WHERE LocType = 0");
            Sql("UPDATE Locations SET LocationType = 'P' WHERE LocType = 1");
            Sql("UPDATE Locations SET LocationType = 'S' WHERE LocType = 2");
            Sql("UPDATE Locations SET LocationType = 'H' WHERE LocType = 3");

            Sql("UPDATE ItemSlots SET Type = 'A' WHERE SlotType = 0");
            Sql("UPDATE ItemSlots SET Type = 'B' WHERE SlotType = 1");
            Sql("UPDATE ItemSlots SET Type = 'C' WHERE SlotType = 2");
            Sql("UPDATE ItemSlots SET Type = 'D' WHERE SlotType = 3");

            Sql("UPDATE ItemSlots SET Status = 'E' WHERE SlotStatus = 0");
            Sql("UPDATE ItemSlots SET Status = 'P' WHERE SlotStatus = 1");
            Sql("UPDATE ItemSlots SET Status = 'F' WHERE SlotStatus = 2");

            // These status columns return to string type without any value mapping.
            AlterColumn("dbo.Batches", "Status", c => c.String());
            AlterColumn("dbo.OrderDetails", "VerifyStatus", c => c.String());
            AlterColumn("dbo.OrderDetails", "PrePickStatus", c => c.String());
            AlterColumn("dbo.OrderDetails", "Status", c => c.String());
            DropColumn("dbo.ItemSlots", "SlotStatus");
            DropColumn("dbo.ItemSlots", "SlotType");
            DropColumn("dbo.Locations", "LocType");
            DropColumn("dbo.OrderHeaders", "OrderStatus");
        }
    }
}

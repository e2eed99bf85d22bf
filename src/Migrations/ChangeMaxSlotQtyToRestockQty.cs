/*
 * Renames ItemMasters.MaxSlotQuantity to RestockQuantity in place, keeping the stored values; Down
 * renames it back, so both directions preserve data.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ChangeMaxSlotQtyToRestockQty : DbMigration
    {
        public override void Up()
        {
            RenameColumn("dbo.ItemMasters", "MaxSlotQuantity", "RestockQuantity");
        }
        
        public override void Down()
        {
            RenameColumn("dbo.ItemMasters", "RestockQuantity", "MaxSlotQuantity");
        }
    }
}

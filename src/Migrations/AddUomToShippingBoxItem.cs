/*
 * Adds a required integer UOM column to dbo.ShippingBoxItems on Up; Down drops it again.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddUomToShippingBoxItem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ShippingBoxItems", "UOM", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Dropping it discards stored UOM values.
            DropColumn("dbo.ShippingBoxItems", "UOM");
        }
    }
}

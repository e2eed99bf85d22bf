/*
 * Renames the join table ItemMasterZones to ZoneItemMasters, and Down renames it back; rows and
 * columns are left unchanged.
 */
using System.Data.Entity.Migrations;
    
namespace TabletDirector.Migrations
{
    public partial class EF6 : DbMigration
    {
        public override void Up()
        {
            RenameTable(name: "dbo.ItemMasterZones", newName: "ZoneItemMasters");
        }
        
        public override void Down()
        {
            RenameTable(name: "dbo.ZoneItemMasters", newName: "ItemMasterZones");
        }
    }
}

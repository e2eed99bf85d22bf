/*
 * Changes ItemMasters.ItemCube to six decimal places and back to two, keeping precision 18 and not
 * null.
 */
namespace TabletDirector.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ItemCubeDecimalPrecisionChange : DbMigration {
        public override void Up() {
            // Six places leave 12 integer digits, down from 16.
            AlterColumn("dbo.ItemMasters", "ItemCube", c => c.Decimal(nullable: false, precision: 18, scale: 6));
        }
        
        public override void Down() {
            AlterColumn("dbo.ItemMasters", "ItemCube", c => c.Decimal(nullable: false, precision: 18, scale: 2));
        }
    }
}

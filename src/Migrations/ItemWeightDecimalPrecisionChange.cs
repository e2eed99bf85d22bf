/*
 * Widens ItemMasters.ItemWeight to six decimal places on upgrade and returns it to two on
 * downgrade. The column stays non-null with 18 total digits.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ItemWeightDecimalPrecisionChange : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ItemMasters", "ItemWeight", c => c.Decimal(nullable: false, precision: 18, scale: 6));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.ItemMasters", "ItemWeight", c => c.Decimal(nullable: false, precision: 18, scale: 2));
        }
    }
}

/*
 * Recreates the Quantity column on order detail lots as a non-nullable integer.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class LotQuantity : DbMigration
    {
        public override void Up()
        {
            // If Quantity already exists, its named default constraint is removed first, because
            // SQL Server will not drop a column with a bound default. The column is then dropped,
            // so existing quantities are discarded before the column is added again.
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'Quantity' AND Object_ID = Object_ID(N'OrderDetailLots'))" +
                  "\r\n" +
                  "                  BEGIN" +
                  "\r\n" +
                  "                  ALTER TABLE OrderDetailLots DROP CONSTRAINT DF__OrderDeta__Quant__0B91BA14;" +
                  "\r\n" +
                  "                  ALTER TABLE OrderDetailLots DROP COLUMN Quantity;" +
                  "\r\n" +
                  "                  END");
            // The column is non-nullable, so each lot row must end up with a value.
            AddColumn("dbo.OrderDetailLots", "Quantity", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderDetailLots", "Quantity");
        }
    }
}

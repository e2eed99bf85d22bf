/*
 * Replaces the single ForceVerifyScans flag on groups with separate item-scan and lot-scan flags.
 * It also adds a verified flag to order headers. Up clears out any existing copies of the new
 * columns before adding them, and Down reverses the change.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VerifyScans : DbMigration
    {
        public override void Up()
        {
            // Each block below drops a column only if it exists. It removes the column's named
            // default constraint first, because SQL Server refuses to drop a column with a bound
            // default.
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'ForceVerifyLotScan' AND Object_ID = Object_ID(N'Groups'))" +
                  "\r\n" +
                  "                  BEGIN" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP CONSTRAINT DF__Groups__ForceVer__0A9D95DB;" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP COLUMN ForceVerifyLotScan;" +
                  "\r\n" +
                  "                  END");
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'ForceVerifyItemScan' AND Object_ID = Object_ID(N'Groups'))" +
                  "\r\n" +
                  "                  BEGIN" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP CONSTRAINT DF__Groups__ForceVer__09A971A2;" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP COLUMN ForceVerifyItemScan;" +
                  "\r\n" +
                  "                  END");
            // Dropping IsVerified here discards any stored verification state before the column is
            // recreated.
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'IsVerified' AND Object_ID = Object_ID(N'OrderHeaders'))" +
                  "\r\n" +
                  "                  BEGIN" +
                  "\r\n" +
                  "                  ALTER TABLE OrderHeaders DROP CONSTRAINT DF__OrderHead__IsVer__07C12930;" +
                  "\r\n" +
                  "                  ALTER TABLE OrderHeaders DROP COLUMN IsVerified;" +
                  "\r\n" +
                  "                  END");
            // All three new flags are non-nullable booleans.
            AddColumn("dbo.OrderHeaders", "IsVerified", c => c.Boolean(nullable: false));
            AddColumn("dbo.Groups", "ForceVerifyItemScan", c => c.Boolean(nullable: false));
            AddColumn("dbo.Groups", "ForceVerifyLotScan", c => c.Boolean(nullable: false));
            // The old combined flag is dropped only after both replacement columns exist. Its
            // values are not copied into them.
            DropColumn("dbo.Groups", "ForceVerifyScans");
        }
        
        /// <summary>
        /// Down brings back ForceVerifyScans without its old values and removes the three flags
        /// added by Up.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Groups", "ForceVerifyScans", c => c.Boolean(nullable: false));
            DropColumn("dbo.Groups", "ForceVerifyLotScan");
            DropColumn("dbo.Groups", "ForceVerifyItemScan");
            DropColumn("dbo.OrderHeaders", "IsVerified");
        }
    }
}

/*
 * Adds a cart-type link to order headers, two text pattern columns to vendors and two flags to
 * groups, and seeds the vendor patterns. Up first removes any existing copies of these columns and
 * their index and key, then recreates them. Down removes them again in reverse dependency order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class BatchBuild : DbMigration
    {
        public override void Up()
        {
            // Each guarded drop checks the system catalog first, so Up can run on a database that
            // already has some of these objects without failing on a duplicate. Any values already
            // held in those columns are lost.
            Sql("IF EXISTS (SELECT name FROM sys.indexes WHERE object_id = OBJECT_ID('OrderHeaders') AND name = 'IX_CartTypeID')" +
                  "\r\n" +
                  "                  DROP INDEX OrderHeaders.IX_CartTypeId");
            // The index and foreign key on CartTypeId go before the column, since SQL Server will
            // not drop a column that an index or constraint still references.
            Sql("IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'FK_dbo.OrderHeaders_dbo.CartTypes_CartTypeId')" +
                  "\r\n" +
                  "                  ALTER TABLE OrderHeaders DROP CONSTRAINT [FK_dbo.OrderHeaders_dbo.CartTypes_CartTypeId]");
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'ForceVerifyScans' AND Object_ID = Object_ID(N'Groups'))" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP COLUMN ForceVerifyScans");
            // The named default constraint must be dropped before its column, or SQL Server
            // rejects the column drop.
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'BatchPicksBeforePuts' AND Object_ID = Object_ID(N'Groups'))" +
                  "\r\n" +
                  "                  BEGIN" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP CONSTRAINT DF__Groups__BatchPic__08B54D69;" +
                  "\r\n" +
                  "                  ALTER TABLE Groups DROP COLUMN BatchPicksBeforePuts;" +
                  "\r\n" +
                  "                  END");
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'LocationRegex' AND Object_ID = Object_ID(N'Vendors'))" +
                  "\r\n" +
                  "                  ALTER TABLE Vendors DROP COLUMN LocationRegex");
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'ItemRegex' AND Object_ID = Object_ID(N'Vendors'))" +
                  "\r\n" +
                  "                  ALTER TABLE Vendors DROP COLUMN ItemRegex");
            Sql("IF EXISTS (SELECT * FROM sys.columns WHERE Name = N'CartTypeId' AND Object_ID = Object_ID(N'OrderHeaders'))" +
                  "\r\n" +
                  "                  ALTER TABLE OrderHeaders DROP COLUMN CartTypeId");
            // CartTypeId is nullable, so existing order headers need no cart type.
            AddColumn("dbo.OrderHeaders", "CartTypeId", c => c.Int());
            AddColumn("dbo.Vendors", "ItemRegex", c => c.String());
            AddColumn("dbo.Vendors", "LocationRegex", c => c.String());
            AddColumn("dbo.Groups", "BatchPicksBeforePuts", c => c.Boolean(nullable: false));
            AddColumn("dbo.Groups", "ForceVerifyScans", c => c.Boolean(nullable: false));
            // The key is added before the index, and both come after the column they use.
            AddForeignKey("dbo.OrderHeaders", "CartTypeId", "dbo.CartTypes", "Id");
            CreateIndex("dbo.OrderHeaders", "CartTypeId");
            // This runs after the columns exist and fills every vendor row with the pattern
            // ^(\S+)$. That pattern matches a whole value of one or more non-whitespace characters
            // and captures it, so "A-12" matches while "A 12" does not.
            Sql("UPDATE Vendors SET ItemRegex = '^(\\S+)$', LocationRegex = '^(\\S+)$'");
        }
        
        public override void Down()
        {
            // Down drops the index and foreign key before CartTypeId for the same dependency
            // reason as in Up.
            DropIndex("dbo.OrderHeaders", new[] { "CartTypeId" });
            DropForeignKey("dbo.OrderHeaders", "CartTypeId", "dbo.CartTypes");
            DropColumn("dbo.Groups", "ForceVerifyScans");
            DropColumn("dbo.Groups", "BatchPicksBeforePuts");
            DropColumn("dbo.Vendors", "LocationRegex");
            DropColumn("dbo.Vendors", "ItemRegex");
            DropColumn("dbo.OrderHeaders", "CartTypeId");
        }
    }
}

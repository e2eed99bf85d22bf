/*
 * Adds four nullable pattern columns to AppSettings and seeds every existing row with default
 * patterns. Down drops them in reverse order, which loses any stored patterns.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AppRegularExp : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "CartRegex", c => c.String());
            AddColumn("dbo.AppSettings", "LotRegex", c => c.String());
            AddColumn("dbo.AppSettings", "ItemRegex", c => c.String());
            AddColumn("dbo.AppSettings", "LocationRegex", c => c.String());

            // With no WHERE clause, all AppSettings rows get these defaults; for example, a cart
            // must match CART plus two digits, such as CART07.
            Sql(@"UPDATE AppSettings SET CartRegex = '^CART\d\d$', LotRegex = '^\d+$', ItemRegex = '^\S+$', LocationRegex = '^\S+$'");            
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "LocationRegex");
            DropColumn("dbo.AppSettings", "ItemRegex");
            DropColumn("dbo.AppSettings", "LotRegex");
            DropColumn("dbo.AppSettings", "CartRegex");
        }
    }
}

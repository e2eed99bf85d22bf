/*
 * Up adds a nullable CustomerCountry string to dbo.OrderHeaders and a nullable CreateDateTime to
 * dbo.PoHeaders.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PoCreateDateTime : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "CustomerCountry", c => c.String());
            AddColumn("dbo.PoHeaders", "CreateDateTime", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Down drops the two columns in the reverse order of Up.
            DropColumn("dbo.PoHeaders", "CreateDateTime");
            DropColumn("dbo.OrderHeaders", "CustomerCountry");
        }
    }
}

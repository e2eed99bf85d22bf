/*
 * Adds two required flags, PackingCloseAll and PickShowInventoryReturn, to Groups. Down drops them
 * in reverse order of creation and discards their stored values.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PackCloseAll : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "PackingCloseAll", c => c.Boolean(nullable: false));
            AddColumn("dbo.Groups", "PickShowInventoryReturn", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "PickShowInventoryReturn");
            DropColumn("dbo.Groups", "PackingCloseAll");
        }
    }
}

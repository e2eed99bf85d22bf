/*
 * Adds a non-nullable integer HostId column to dbo.OrderDetails and drops eight columns from
 * dbo.ItemMasters. Down adds those eight back as non-nullable single-precision columns and then
 * drops HostId.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class OrderDetailHostId : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderDetails", "HostId", c => c.Int(nullable: false));
            DropColumn("dbo.ItemMasters", "ItemLength");
            DropColumn("dbo.ItemMasters", "ItemWidth");
            DropColumn("dbo.ItemMasters", "ItemHeight");
            DropColumn("dbo.ItemMasters", "CaseLength");
            DropColumn("dbo.ItemMasters", "CaseWidth");
            DropColumn("dbo.ItemMasters", "CaseHeight");
            DropColumn("dbo.ItemMasters", "CaseWeight");
            DropColumn("dbo.ItemMasters", "CaseCube");
        }
        
        public override void Down()
        {
            // The values that Up dropped are not restored; existing rows get only whatever the SQL
            // generator supplies for a non-nullable column added without a stated default.
            AddColumn("dbo.ItemMasters", "CaseCube", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseWeight", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseHeight", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseWidth", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseLength", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "ItemHeight", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "ItemWidth", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "ItemLength", c => c.Single(nullable: false));
            DropColumn("dbo.OrderDetails", "HostId");
        }
    }
}

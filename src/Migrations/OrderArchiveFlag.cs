/*
 * Adds an OrderHeaders SetToArchive flag and five Groups permissions for slotting put, pull, move,
 * restock and clear; Down drops them all in reverse order.
 */
using System;
using System.Data.Entity.Migrations;
    
namespace TabletDirector.Migrations
{
    public partial class OrderArchiveFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "SetToArchive", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowSlottingPut", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowSlottingPull", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowSlottingMove", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowSlottingRestock", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "AllowSlottingClear", c => c.Boolean(nullable: false, defaultValue: false));
            // The columns are added with a false default, then every existing group is set to true
            // for all five, so only rows inserted afterwards without a value start as false.
            Sql("UPDATE Groups SET AllowSlottingPut = 1, AllowSlottingPull = 1, AllowSlottingMove = 1, AllowSlottingRestock = 1, AllowSlottingClear = 1");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "AllowSlottingClear");
            DropColumn("dbo.Groups", "AllowSlottingRestock");
            DropColumn("dbo.Groups", "AllowSlottingMove");
            DropColumn("dbo.Groups", "AllowSlottingPull");
            DropColumn("dbo.Groups", "AllowSlottingPut");
            DropColumn("dbo.OrderHeaders", "SetToArchive");
        }
    }
}

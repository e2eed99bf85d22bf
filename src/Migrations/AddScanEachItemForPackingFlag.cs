/*
 * Adds a non-nullable boolean column ScanItemPacking to dbo.Groups on upgrade; downgrade drops it
 * and any values it held.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddScanEachItemForPackingFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "ScanItemPacking", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "ScanItemPacking");
        }
    }
}

/*
 * Adds a StagingLocation string column to dbo.Carts on Up; Down drops it.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddStagingCartLocationField : DbMigration
    {
        public override void Up()
        {
            // Declared without nullable: false, so existing carts hold null.
            AddColumn("dbo.Carts", "StagingLocation", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Carts", "StagingLocation");
        }
    }
}

/*
 * Adds the EnablePutCompleteScan flag to Groups, and rollback removes it.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPutCompleteScanFlag : DbMigration
    {
        public override void Up()
        {
            // The false default gives every existing group the flag switched off.
            AddColumn("dbo.Groups", "EnablePutCompleteScan", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "EnablePutCompleteScan");
        }
    }
}

/*
 * Adds a non-null AutoNextRestock flag to Groups, with existing rows set to false by the default;
 * Down drops the column.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAutoNextRestockFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "AutoNextRestock", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "AutoNextRestock");
        }
    }
}

/*
 * Adds a required CartTypeSelection boolean to Groups, with existing rows set to false by the
 * default, and removes that column in Down.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCartTypeGroupFlag : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "CartTypeSelection", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "CartTypeSelection");
        }
    }
}

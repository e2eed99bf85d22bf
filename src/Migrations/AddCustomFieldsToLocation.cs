/*
 * Adds five custom-field columns to the Locations table, and rollback removes them. Up and Down
 * mirror each other.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddCustomFieldsToLocation : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Locations", "CustomField1", c => c.String());
            AddColumn("dbo.Locations", "CustomField2", c => c.String());
            AddColumn("dbo.Locations", "CustomField3", c => c.String());
            AddColumn("dbo.Locations", "CustomField4", c => c.String());
            // Unlike the four string fields, the fifth holds a nullable date and time.
            AddColumn("dbo.Locations", "CustomField5", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse of the order Up created them.
            DropColumn("dbo.Locations", "CustomField5");
            DropColumn("dbo.Locations", "CustomField4");
            DropColumn("dbo.Locations", "CustomField3");
            DropColumn("dbo.Locations", "CustomField2");
            DropColumn("dbo.Locations", "CustomField1");
        }
    }
}

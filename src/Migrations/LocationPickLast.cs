/*
 * Adds a required PickLast bit to Locations, skipped if that column already exists, and makes
 * Groups.Name required; Down reverses both steps.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LocationPickLast : DbMigration
    {
        public override void Up()
        {
            // The column is added nullable, filled with 0, then made NOT NULL; the UPDATE goes
            // through EXEC because the batch compiles before the column exists.
            Sql(@"IF NOT EXISTS(select * from sys.columns WHERE Name = N'PickLast' and Object_ID = Object_ID(N'Locations'))
                  BEGIN
                    ALTER TABLE [Locations] ADD PickLast bit
                    EXEC ('UPDATE [Locations] SET PickLast = 0')
                    ALTER TABLE [Locations] ALTER COLUMN PickLast bit NOT NULL
                  END");
            
            AlterColumn("dbo.Groups", "Name", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Groups", "Name", c => c.String());
            DropColumn("dbo.Locations", "PickLast");
        }
    }
}

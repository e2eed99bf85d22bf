/*
 * Makes area names required in the database, and Down makes them optional again.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChangedAreaNameToRequired : DbMigration
    {
        public override void Up()
        {
            // This fails if any existing area has a NULL name.
            AlterColumn("dbo.Areas", "Name", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Areas", "Name", c => c.String());
        }
    }
}

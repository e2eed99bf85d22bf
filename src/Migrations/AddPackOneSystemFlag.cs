/*
 * Adds a non-nullable boolean PackOneSystem column to AppSettings; Down drops it again.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddPackOneSystemFlag : DbMigration
    {
        public override void Up()
        {
            // Non-nullable, so existing settings rows must receive a value when it is added.
            AddColumn("dbo.AppSettings", "PackOneSystem", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "PackOneSystem");
        }
    }
}

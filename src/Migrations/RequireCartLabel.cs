/*
 * Makes cart labels required, first filling existing nulls with empty strings.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RequireCartLabel : DbMigration
    {
        public override void Up()
        {
            // This must run before the alter, or null labels would make the NOT NULL change fail.
            Sql("UPDATE dbo.Carts SET Label = N'' WHERE Label IS NULL");
            AlterColumn("dbo.Carts", "Label", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Carts", "Label", c => c.String());
        }
    }
}

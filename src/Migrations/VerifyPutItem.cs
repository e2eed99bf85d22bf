/*
 * Adds two Groups flags, ReceiveToStorage and VerifyPutawayItem, starting false, and retypes some
 * Locations rows.
 */
using System;
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations
{
    public sealed partial class VerifyPutItem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "ReceiveToStorage", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "VerifyPutawayItem", c => c.Boolean(nullable: false, defaultValue: false));

            // Only rows with LocType 0 and PickSequence 9999 change to LocType 4; Down does not
            // set them back.
            Sql("UPDATE Locations SET LocType = 4 WHERE LocType = 0 AND PickSequence = 9999;");
        }

        public override void Down()
        {
            DropColumn("dbo.Groups", "VerifyPutawayItem");
            DropColumn("dbo.Groups", "ReceiveToStorage");
        }
    }
}

/*
 * Adds a required StoreInventoryRecords flag, makes Locations.PickSequence required, and shifts
 * stored timestamps in many tables from server local time to UTC. Down only undoes the schema
 * changes; zero-filled sequences and shifted times stay as they are.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class StoreInvFlag : DbMigration
    {
        public override void Up()
        {
            // This must come before the AlterColumn below, which cannot make PickSequence NOT NULL
            // while any row still holds NULL.
            Sql(@"UPDATE Locations SET PickSequence = 0 WHERE PickSequence IS NULL");
            AddColumn("dbo.AppSettings", "StoreInventoryRecords", c => c.Boolean(nullable: false));
            AlterColumn("dbo.Locations", "PickSequence", c => c.Int(nullable: false));

            // The offset is the number of whole hours UTC is ahead of server time when the
            // migration runs. For example, on a UTC-5 server it is 5, so 08:00 becomes 13:00; NULL
            // times stay NULL.
            Sql(@"UPDATE AppSettings SET LastOrderPullTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), LastOrderPullTime)");
            Sql(@"UPDATE AppSettings SET LastItemPullTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), LastItemPullTime)");
            Sql(@"UPDATE Batches SET CreateDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CreateDateTime)");
            Sql(@"UPDATE CycleCounts SET CountedDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CountedDateTime)");
            Sql(@"UPDATE HostMessages SET CreateDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CreateDateTime)");
            Sql(@"UPDATE Inventories SET CreateDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CreateDateTime)");
            Sql(@"UPDATE OrderArchives SET CreateDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CreateDateTime)");
            Sql(@"UPDATE OrderDetailPicks SET PickedDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), PickedDateTime)");
            Sql(@"UPDATE OrderHeaders SET CreateDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CreateDateTime)");
            Sql(@"UPDATE OrderHeaders SET InProcessDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), InProcessDateTime)");
            // Down leaves these shifts in place, so running Down and then Up shifts every time a
            // second time.
            Sql(@"UPDATE OrderHeaders SET CompletedDateTime = DATEADD(hh, DATEDIFF(hh, GETDATE(), GETUTCDATE()), CompletedDateTime)");           
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Locations", "PickSequence", c => c.Int());
            DropColumn("dbo.AppSettings", "StoreInventoryRecords");
        }
    }
}

/*
 * Adds non-nullable boolean flags to Groups and OrderHeaders and inserts one HostTriggers row of
 * type 110.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChaosVerify : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "EnableChaosVerify", c => c.Boolean(nullable: false));
            AddColumn("dbo.OrderHeaders", "ChaosVerify", c => c.Boolean(nullable: false));
            // Down leaves this row in place, so each new run of Up inserts another.
            Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, 110, 0, 0, 0);");
        }
        
        public override void Down()
        {
            // Only the columns are removed here.
            DropColumn("dbo.OrderHeaders", "ChaosVerify");
            DropColumn("dbo.Groups", "EnableChaosVerify");
        }
    }
}

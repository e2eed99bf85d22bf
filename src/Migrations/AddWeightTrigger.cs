/*
 * Adds a required ShowWeightCalcButton flag to Groups and seeds one HostTriggers row. Down removes
 * only the column.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddWeightTrigger : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Groups", "ShowWeightCalcButton", c => c.Boolean(nullable: false));
            // Runs as plain SQL on upgrade. Every listed field other than TriggerType is set to 0.
            Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, 107, 0, 0, 0)");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "ShowWeightCalcButton");
        }
    }
}

/*
 * Seeds one HostTriggers row with trigger type 106. Down is empty, so rolling back keeps that row.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPoCompleteTrigger : DbMigration
    {
        public override void Up()
        {
            Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0,106,0,0,0)");
        }

        public override void Down()
        {
        }
    }
}

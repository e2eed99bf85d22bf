/*
 * Makes Queues.State required; Down makes it nullable again, as AddQueue first created it.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ChangedQueueStatusField : DbMigration
    {
        public override void Up()
        {
            // This fails if any existing row still holds a null State.
            AlterColumn("dbo.Queues", "State", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Queues", "State", c => c.Int());
        }
    }
}

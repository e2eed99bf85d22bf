/*
 * Makes HistoryLogs.DateTime1 accept nulls by altering it to a nullable DateTime; Down restores
 * the non-null constraint on that column.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class HostLogDateChangedToNullable : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.HistoryLogs", "DateTime1", c => c.DateTime());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.HistoryLogs", "DateTime1", c => c.DateTime(nullable: false));
        }
    }
}

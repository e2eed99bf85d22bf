/*
 * Up drops the LastOrderPullTime and LastItemPullTime columns from dbo.AppSettings. Down re-adds
 * both as nullable DateTime columns, which come back empty.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemovePullTimes : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.AppSettings", "LastOrderPullTime");
            DropColumn("dbo.AppSettings", "LastItemPullTime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.AppSettings", "LastItemPullTime", c => c.DateTime());
            AddColumn("dbo.AppSettings", "LastOrderPullTime", c => c.DateTime());
        }
    }
}

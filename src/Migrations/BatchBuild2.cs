/*
 * Adds a nullable PickZoneName string to OrderHeaders and two Groups flags, EnableBatchBuild and
 * EnablePutaway, that start false on existing rows; Down removes them.
 */
using System;
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations
{
    public sealed partial class BatchBuild2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "PickZoneName", c => c.String());
            AddColumn("dbo.Groups", "EnableBatchBuild", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Groups", "EnablePutaway", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        /// <summary>
        /// Drops columns in reverse order of Up; their stored values are lost.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Groups", "EnablePutaway");
            DropColumn("dbo.Groups", "EnableBatchBuild");
            DropColumn("dbo.OrderHeaders", "PickZoneName");
        }
    }
}

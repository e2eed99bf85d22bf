/*
 * Records when a location was last cycle counted and by which user. Up adds two nullable columns
 * to dbo.Locations, indexes the user column and ties it to dbo.Users; Down reverses these steps.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LocLastCycleCount : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Locations", "LastCycleCountDateTime", c => c.DateTime());
            AddColumn("dbo.Locations", "LastCycleCountUserId", c => c.Int());
            CreateIndex("dbo.Locations", "LastCycleCountUserId");
            AddForeignKey("dbo.Locations", "LastCycleCountUserId", "dbo.Users", "Id");
        }
        
        public override void Down()
        {
            // The foreign key is dropped first, then the index, then the columns, because SQL
            // Server will not drop a column that a constraint or index still uses.
            DropForeignKey("dbo.Locations", "LastCycleCountUserId", "dbo.Users");
            DropIndex("dbo.Locations", new[] { "LastCycleCountUserId" });
            DropColumn("dbo.Locations", "LastCycleCountUserId");
            DropColumn("dbo.Locations", "LastCycleCountDateTime");
        }
    }
}

/*
 * Up creates the dbo.ChartSettings table and adds an integer AmountOfDashboardPannels column to
 * dbo.AppSettings; Down reverses both in the opposite order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ChartSettingsPersistance : DbMigration
    {
        public override void Up()
        {
            // Id is an identity primary key assigned by the database.
            CreateTable(
                "dbo.ChartSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Rank = c.String(nullable: false),
                        Period = c.Int(nullable: false),
                        MinimumSalesValue = c.Int(nullable: false),
                        MaximumSalesValue = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
                        
            AddColumn("dbo.AppSettings", "AmountOfDashboardPannels", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // The column is dropped before the table, undoing Up's steps last to first.
            DropColumn("dbo.AppSettings", "AmountOfDashboardPannels");
            DropTable("dbo.ChartSettings");
        }
    }
}

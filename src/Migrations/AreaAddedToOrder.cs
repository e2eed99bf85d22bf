/*
 * Gives order headers an optional, indexed reference to an area, using the Areas table that the
 * earlier AddArea migration creates.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AreaAddedToOrder : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.OrderHeaders", "AreaId", c => c.Int());
            CreateIndex("dbo.OrderHeaders", "AreaId");
            AddForeignKey("dbo.OrderHeaders", "AreaId", "dbo.Areas", "Id");
        }
        
        public override void Down()
        {
            // The key and index go first because the column cannot be dropped while they depend on
            // it.
            DropForeignKey("dbo.OrderHeaders", "AreaId", "dbo.Areas");
            DropIndex("dbo.OrderHeaders", new[] { "AreaId" });
            DropColumn("dbo.OrderHeaders", "AreaId");
        }
    }
}

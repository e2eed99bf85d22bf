/*
 * Creates an Areas table with an identity key and an optional name, and links each location to at
 * most one area through a nullable foreign key. Down undoes these steps in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddArea : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Areas",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Name = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // Nullable, so existing location rows keep working with no area assigned.
            AddColumn("dbo.Locations", "AreaId", c => c.Int());
            CreateIndex("dbo.Locations", "AreaId");
            AddForeignKey("dbo.Locations", "AreaId", "dbo.Areas", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Locations", "AreaId", "dbo.Areas");
            DropIndex("dbo.Locations", new[] { "AreaId" });
            DropColumn("dbo.Locations", "AreaId");
            DropTable("dbo.Areas");
        }
    }
}

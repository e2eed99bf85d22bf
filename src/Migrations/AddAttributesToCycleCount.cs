/*
 * Adds a required CycleCount_Id column to Attributes, indexes it and makes it a foreign key to
 * CycleCounts.Id; Down undoes these steps.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddAttributesToCycleCount : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Attributes", "CycleCount_Id", c => c.Int(nullable: false));
            CreateIndex("dbo.Attributes", "CycleCount_Id");
            AddForeignKey("dbo.Attributes", "CycleCount_Id", "dbo.CycleCounts", "Id");
        }
        
        public override void Down()
        {
            // Drop order reverses Up, since the constraint and the index both rest on the column.
            DropForeignKey("dbo.Attributes", "CycleCount_Id", "dbo.CycleCounts");
            DropIndex("dbo.Attributes", new[] { "CycleCount_Id" });
            DropColumn("dbo.Attributes", "CycleCount_Id");
        }
    }
}

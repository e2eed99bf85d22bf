/*
 * Ties Attributes rows to ItemMasters through a required ItemMaster_Id column, indexed and made a
 * foreign key to ItemMasters.Id; Down reverses this.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ItemMasterAttributes : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Attributes", "ItemMaster_Id", c => c.Int(nullable: false));
            CreateIndex("dbo.Attributes", "ItemMaster_Id");
            AddForeignKey("dbo.Attributes", "ItemMaster_Id", "dbo.ItemMasters", "Id");
        }
        
        public override void Down()
        {
            // Reverse of Up: the key and the index depend on the column, so they go first.
            DropForeignKey("dbo.Attributes", "ItemMaster_Id", "dbo.ItemMasters");
            DropIndex("dbo.Attributes", new[] { "ItemMaster_Id" });
            DropColumn("dbo.Attributes", "ItemMaster_Id");
        }
    }
}

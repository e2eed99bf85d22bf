/*
 * Up indexes Queues.ItemMasterId and makes it a foreign key to ItemMasters; Down removes the key,
 * then the index, reversing Up.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddItemToQueue : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.Queues", "ItemMasterId");
            // Without cascade delete, deleting a referenced item master does not also delete its
            // queue rows.
            AddForeignKey("dbo.Queues", "ItemMasterId", "dbo.ItemMasters", "Id", cascadeDelete: false);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Queues", "ItemMasterId", "dbo.ItemMasters");
            DropIndex("dbo.Queues", new[] { "ItemMasterId" });
        }
    }
}

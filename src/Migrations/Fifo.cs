/*
 * Adds a nullable DateCreated timestamp column to ItemSlots, and Down drops it again.
 */
using System.Data.Entity.Migrations;

namespace TabletDirector.Migrations
{
    public partial class Fifo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ItemSlots", "DateCreated", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ItemSlots", "DateCreated");
        }
    }
}

/*
 * Gives each Attributes row a required PoDetailReceipt_Id column, indexed and constrained as a
 * foreign key to PoDetailReceipts.Id; Down reverses this.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ReceivingAttributes : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Attributes", "PoDetailReceipt_Id", c => c.Int(nullable: false));
            CreateIndex("dbo.Attributes", "PoDetailReceipt_Id");
            AddForeignKey("dbo.Attributes", "PoDetailReceipt_Id", "dbo.PoDetailReceipts", "Id");
        }
        
        public override void Down()
        {
            // Steps run opposite to Up, because the key and the index depend on the column, which
            // is dropped last.
            DropForeignKey("dbo.Attributes", "PoDetailReceipt_Id", "dbo.PoDetailReceipts");
            DropIndex("dbo.Attributes", new[] { "PoDetailReceipt_Id" });
            DropColumn("dbo.Attributes", "PoDetailReceipt_Id");
        }
    }
}

namespace TabletDirector.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class AddPutawayObject : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddPutawayObject));
        
        string IMigrationMetadata.Id
        {
            get { return "201804301749174_AddPutawayObject"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            DropForeignKey("dbo.PoDetailReceipts", "PutawayLocationId", "dbo.Locations");
            DropForeignKey("dbo.PoDetailReceipts", "PutawayUserId", "dbo.Users");
            DropIndex("dbo.PoDetailReceipts", new[] { "PutawayLocationId" });
            DropIndex("dbo.PoDetailReceipts", new[] { "PutawayUserId" });
            CreateTable(
                "dbo.Putaways",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PutawayQuantity = c.Int(nullable: false),
                        PutawayLocationId = c.Int(),
                        PutawayUserId = c.Int(),
                        PutawayDateTime = c.DateTime(),
                        PoDetailReceiptId = c.Int(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PoDetailReceipts", t => t.PoDetailReceiptId)
                .ForeignKey("dbo.Locations", t => t.PutawayLocationId)
                .ForeignKey("dbo.Users", t => t.PutawayUserId)
                .Index(t => t.PutawayLocationId)
                .Index(t => t.PutawayUserId)
                .Index(t => t.PoDetailReceiptId);
            
            DropColumn("dbo.PoDetailReceipts", "PutawayQuantity");
            DropColumn("dbo.PoDetailReceipts", "PutawayLocationId");
            DropColumn("dbo.PoDetailReceipts", "PutawayUserId");
            DropColumn("dbo.PoDetailReceipts", "PutawayDateTime");
        }
        
        public override void Down()
        {
            AddColumn("dbo.PoDetailReceipts", "PutawayDateTime", c => c.DateTime());
            AddColumn("dbo.PoDetailReceipts", "PutawayUserId", c => c.Int());
            AddColumn("dbo.PoDetailReceipts", "PutawayLocationId", c => c.Int());
            AddColumn("dbo.PoDetailReceipts", "PutawayQuantity", c => c.Int(nullable: false));
            DropForeignKey("dbo.Putaways", "PutawayUserId", "dbo.Users");
            DropForeignKey("dbo.Putaways", "PutawayLocationId", "dbo.Locations");
            DropForeignKey("dbo.Putaways", "PoDetailReceiptId", "dbo.PoDetailReceipts");
            DropIndex("dbo.Putaways", new[] { "PoDetailReceiptId" });
            DropIndex("dbo.Putaways", new[] { "PutawayUserId" });
            DropIndex("dbo.Putaways", new[] { "PutawayLocationId" });
            DropTable("dbo.Putaways");
            CreateIndex("dbo.PoDetailReceipts", "PutawayUserId");
            CreateIndex("dbo.PoDetailReceipts", "PutawayLocationId");
            AddForeignKey("dbo.PoDetailReceipts", "PutawayUserId", "dbo.Users", "Id");
            AddForeignKey("dbo.PoDetailReceipts", "PutawayLocationId", "dbo.Locations", "Id");
        }
    }
}

/*
 * Creates the dbo.OrderArchives table and extends several tables: a nullable user reference on
 * dbo.OrderDetails and dbo.Inventories, a required NeedsCycleCount flag on dbo.Locations, and two
 * required flags on dbo.AppSettings. Up adds the columns first, then the foreign keys to Users,
 * then the indexes. Down undoes the same steps in reverse, so nothing is dropped while something
 * still depends on it.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace TabletDirector.Migrations
{
    public sealed class Pelmeria : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            
            // OrderArchives has an identity primary key and no foreign keys, so its OrderHeaderId
            // and AppSettingId are plain integers that do not tie rows to live orders or settings.
            base.CreateTable(
                "dbo.OrderArchives",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        InputBarcode = c.String(),
                        AppSettingId = c.Int(nullable: false),
                        UserName = c.String(),
                        OrderHeaderId = c.Int(nullable: false),
                        PONumber = c.String(),
                        Status = c.String(),
                        LocationId = c.String(),
                        ArchiveDate = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            base.AddColumn("dbo.OrderDetails", "VerifiedUserId", c => c.Int());
            base.AddColumn("dbo.Locations", "NeedsCycleCount", c => c.Boolean(nullable: false));
            base.AddColumn("dbo.Inventories", "UserId", c => c.Int());
            base.AddColumn("dbo.AppSettings", "ForceDifferentVerifyUser", c => c.Boolean(nullable: false));
            base.AddColumn("dbo.AppSettings", "ArchiveOrderOnDelete", c => c.Boolean(nullable: false));
            // Both new user columns are nullable ints, so rows without a user stay valid under
            // these foreign keys.
            base.AddForeignKey("dbo.OrderDetails", "VerifiedUserId", "Users", "Id");
            base.AddForeignKey("dbo.Inventories", "UserId", "Users", "Id");
            base.CreateIndex("dbo.OrderDetails", "VerifiedUserId");
            base.CreateIndex("dbo.Inventories", "UserId");
        }
        
        public override void Down()
        {
            base.DropIndex("dbo.Inventories", new[] { "UserId" });
            base.DropIndex("dbo.OrderDetails", new[] { "VerifiedUserId" });
            base.DropForeignKey("dbo.Inventories", "UserId", "Users");
            base.DropForeignKey("dbo.OrderDetails", "VerifiedUserId", "Users");
            base.DropColumn("dbo.AppSettings", "ArchiveOrderOnDelete");
            base.DropColumn("dbo.AppSettings", "ForceDifferentVerifyUser");
            base.DropColumn("dbo.Inventories", "UserId");
            base.DropColumn("dbo.Locations", "NeedsCycleCount");
            base.DropColumn("dbo.OrderDetails", "VerifiedUserId");
            // OrderArchives is dropped last, and nothing else in this migration references it, so
            // only the indexes and keys above need a fixed order.
            base.DropTable("dbo.OrderArchives");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201212041943240_Pelmeria"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Pelmeria));
    }
}

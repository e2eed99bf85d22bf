/*
 * Creates two child tables of PoDetails, one for lot numbers with quantities and one for serial
 * numbers, and Down removes them. Each row points at one PoDetail through a required, indexed
 * foreign key.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class PoSerialLot : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PoSerialLot));

        string IMigrationMetadata.Id
        {
            get { return "201309032001076_PoSerialLot"; }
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
            // Identity Id keys each lot row. Many rows may share a PoDetailId, so one PO line can
            // hold several lots, each with its own Quantity, and cascadeDelete removes them when
            // that PoDetails row is deleted.
            CreateTable(
                "dbo.PoDetailLots",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PoDetailId = c.Int(nullable: false),
                        Number = c.String(nullable: false),
                        Quantity = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PoDetails", t => t.PoDetailId, cascadeDelete: true)
                .Index(t => t.PoDetailId);
            
            // Has the same shape as the lot table but no Quantity column, so each row records one
            // serial Number for its PO line.
            CreateTable(
                "dbo.PoDetailSerials",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        PoDetailId = c.Int(nullable: false),
                        Number = c.String(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.PoDetails", t => t.PoDetailId, cascadeDelete: true)
                .Index(t => t.PoDetailId);
        }
        
        public override void Down()
        {
            // The indexes and foreign keys are removed before the tables they sit on are dropped.
            DropIndex("dbo.PoDetailSerials", new[] { "PoDetailId" });
            DropIndex("dbo.PoDetailLots", new[] { "PoDetailId" });
            DropForeignKey("dbo.PoDetailSerials", "PoDetailId", "dbo.PoDetails");
            DropForeignKey("dbo.PoDetailLots", "PoDetailId", "dbo.PoDetails");
            DropTable("dbo.PoDetailSerials");
            DropTable("dbo.PoDetailLots");
        }
    }
}

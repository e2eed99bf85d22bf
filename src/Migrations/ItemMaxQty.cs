/*
 * Adds a required integer MaxQuantityToSlot column to the ItemMasters table, and Down drops it.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed class ItemMaxQty : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ItemMaxQty));

        string IMigrationMetadata.Id
        {
            get { return "201309042249508_ItemMaxQty"; }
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
            // The column is non-null, but no defaultValue is passed here as it is for the
            // AppSettings flags, so this call does not set the value that existing rows take.
            AddColumn("dbo.ItemMasters", "MaxQuantityToSlot", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // Dropping the column discards every item's stored maximum, and running Up again does
            // not bring it back.
            DropColumn("dbo.ItemMasters", "MaxQuantityToSlot");
        }
    }
}

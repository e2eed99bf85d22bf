/*
 * Adds three nullable text columns for batch name, cart label and cart type name to each pick
 * record; Down drops them in reverse order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class PickCompleteBatch : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PickCompleteBatch));

        string IMigrationMetadata.Id
        {
            // Migrations run in the order of their Ids, so this one follows any whose Id sorts
            // earlier.
            get { return "201312121836090_PickCompleteBatch"; }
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
            // No length is given, so SQL Server gets nvarchar(max); the columns allow NULL, so
            // existing rows need no value.
            AddColumn("dbo.OrderDetailPicks", "BatchName", c => c.String());
            AddColumn("dbo.OrderDetailPicks", "CartLabel", c => c.String());
            AddColumn("dbo.OrderDetailPicks", "CartTypeName", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.OrderDetailPicks", "CartTypeName");
            DropColumn("dbo.OrderDetailPicks", "CartLabel");
            DropColumn("dbo.OrderDetailPicks", "BatchName");
        }
    }
}

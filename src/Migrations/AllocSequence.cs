/*
 * Adds a required integer AllocationSequence column to the Locations table, and removes it again
 * when the migration is rolled back.
 */
namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AllocSequence : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AllocSequence));

        /// <summary>
        /// Entity Framework orders migrations by this Id and records it in the migration history,
        /// so it must stay unchanged once applied.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "201310101527208_AllocSequence"; }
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
            AddColumn("dbo.Locations", "AllocationSequence", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Locations", "AllocationSequence");
        }
    }
}

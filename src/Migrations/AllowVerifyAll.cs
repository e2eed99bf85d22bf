/*
 * Up adds a non-nullable boolean AllowVerifyAll column to the Groups table and Down drops it. The
 * explicit IMigrationMetadata members give Entity Framework this migration's identity and target
 * model.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed class AllowVerifyAll : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            // The false default lets a non-nullable column be added to existing rows, so each
            // existing group starts with the flag off.
            AddColumn("dbo.Groups", "AllowVerifyAll", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Groups", "AllowVerifyAll");
        }

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
			get { return "201211062226421_AllowVerifyAll"; }
		}

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
			get { return null; }
		}

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
			// Looked up by name in this class's resource set through the ResourceManager below.
			get { return Resources.GetString("Target"); }
		}
		
		private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AllowVerifyAll));
    }
}

namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    public sealed partial class BatchByZone : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(BatchByZone));

        string IMigrationMetadata.Id {
            get { return "201308192211034_BatchByZone"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}

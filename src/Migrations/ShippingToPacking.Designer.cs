namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    public sealed partial class ShippingToPacking : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ShippingToPacking));

        string IMigrationMetadata.Id {
            get { return "201308202039239_ShippingToPacking"; }
        }

        string IMigrationMetadata.Source {
            get { return null; }
        }

        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}

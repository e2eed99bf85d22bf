using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed partial class VerifyPutItem : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VerifyPutItem));

        string IMigrationMetadata.Id
        {
            get { return "201401161623096_VerifyPutItem"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}

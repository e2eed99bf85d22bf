using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    public sealed partial class BatchBuild2 : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(BatchBuild2));

        string IMigrationMetadata.Id
        {
            get { return "201401132039007_BatchBuild2"; }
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

using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.0.0")]
    public sealed partial class AfterMerge : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AfterMerge));

        string IMigrationMetadata.Id
        {
            get { return "201308221458394_AfterMerge"; }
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

using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace TabletDirector.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class DashboardCustomLines : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(DashboardCustomLines));
        
        string IMigrationMetadata.Id
        {
            get { return "201708302156017_DashboardCustomLines"; }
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

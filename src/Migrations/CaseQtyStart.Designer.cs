#pragma warning disable 1591

namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class CaseQtyStart : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CaseQtyStart));
        
        string IMigrationMetadata.Id
        {
            get { return "201701101803276_CaseQtyStart"; }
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
#pragma warning restore 1591

using System.CodeDom.Compiler;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;
    
namespace TabletDirector.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.0.2-21211")]
    public sealed partial class OrderArchiveFlag : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OrderArchiveFlag));
        
        string IMigrationMetadata.Id
        {
            get { return "201402171904220_OrderArchiveFlag"; }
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

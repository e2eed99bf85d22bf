namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class LocationPickLast : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(LocationPickLast));
        
        string IMigrationMetadata.Id
        {
            get { return "201407032117235_LocationPickLast"; }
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

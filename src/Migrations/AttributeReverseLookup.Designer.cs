namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AttributeReverseLookup : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AttributeReverseLookup));
        
        string IMigrationMetadata.Id
        {
            get { return "201604251743464_AttributeReverseLookup"; }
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

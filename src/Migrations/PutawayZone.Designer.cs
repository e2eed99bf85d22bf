namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class PutawayZone : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PutawayZone));
        
        string IMigrationMetadata.Id
        {
            get { return "201411131745199_PutawayZone"; }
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

namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class Not_Sure_SyncUp : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Not_Sure_SyncUp));
        
        string IMigrationMetadata.Id
        {
            get { return "201601292140123_Not_Sure_SyncUp"; }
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

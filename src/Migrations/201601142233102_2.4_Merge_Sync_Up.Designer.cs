namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class _24MergeSyncUp : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(_24MergeSyncUp));
        
        string IMigrationMetadata.Id
        {
            get { return "201601142233102_2.4 Merge Sync Up"; }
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

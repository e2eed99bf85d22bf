namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class _247_Sync_Up : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(_247_Sync_Up));
        
        string IMigrationMetadata.Id
        {
            get { return "201601282343404_2-4-7_Sync_Up"; }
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

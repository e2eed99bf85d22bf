namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class eCommerceSyncUp : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(eCommerceSyncUp));
        
        string IMigrationMetadata.Id
        {
            get { return "201601261932578_eCommerceSyncUp"; }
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

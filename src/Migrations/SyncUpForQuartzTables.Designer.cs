namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class SyncUpForQuartzTables : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(SyncUpForQuartzTables));
        
        string IMigrationMetadata.Id
        {
            get { return "201602172023323_SyncUp For QuartzTables"; }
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

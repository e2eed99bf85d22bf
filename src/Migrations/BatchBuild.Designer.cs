namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-0")]
    public sealed partial class BatchBuild : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(BatchBuild));
        
        string IMigrationMetadata.Id
        {
            get { return "201305221739548_BatchBuild"; }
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

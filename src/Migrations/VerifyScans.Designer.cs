namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.0-0")]
    public sealed partial class VerifyScans : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VerifyScans));
        
        string IMigrationMetadata.Id
        {
            get { return "201306062136542_VerifyScans"; }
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

namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.0.2-21211")]
    public sealed partial class InterfaceSettings : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(InterfaceSettings));
        
        string IMigrationMetadata.Id
        {
            get { return "201402241834509_InterfaceSettings"; }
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

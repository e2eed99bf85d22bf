namespace TabletDirector.Migrations {
    using Microsoft.AspNet.Identity.EntityFramework;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class ImportCleanup : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ImportCleanup));
        
        string IMigrationMetadata.Id {
            get { return "201404231825238_ImportCleanup"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}

namespace TabletDirector.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class dupAliases : IMigrationMetadata {
        private readonly ResourceManager Resources = new ResourceManager(typeof(dupAliases));
        
        string IMigrationMetadata.Id {
            get { return "201710311512474_dupAliases"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}

namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class LocLastCycleCount : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(LocLastCycleCount));
        
        string IMigrationMetadata.Id
        {
            get { return "201410011627288_LocLastCycleCount"; }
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

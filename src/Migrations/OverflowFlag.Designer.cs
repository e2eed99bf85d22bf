namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class OverflowFlag : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OverflowFlag));
        
        string IMigrationMetadata.Id
        {
            get { return "201210122158375_OverflowFlag"; }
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

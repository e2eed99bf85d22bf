namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class NewCycleCount : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(NewCycleCount));
        
        string IMigrationMetadata.Id
        {
            get { return "201210241626206_NewCycleCount"; }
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

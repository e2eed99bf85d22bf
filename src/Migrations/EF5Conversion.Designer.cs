namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class EF5Conversion : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EF5Conversion));
        
        string IMigrationMetadata.Id
        {
            get { return "201209080615500_EF5Conversion"; }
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

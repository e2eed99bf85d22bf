namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class Fifo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Fifo));
        
        string IMigrationMetadata.Id
        {
            get { return "201210102214241_Fifo"; }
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

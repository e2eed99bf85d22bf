namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class ItemRequires : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ItemRequires));
        
        string IMigrationMetadata.Id
        {
            get { return "201308292003441_ItemRequires"; }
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

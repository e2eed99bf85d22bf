namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class StoreInvFlag : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(StoreInvFlag));
        
        string IMigrationMetadata.Id
        {
            get { return "201407171911379_StoreInvFlag"; }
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

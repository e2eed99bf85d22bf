namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed partial class TrackInvFlag : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TrackInvFlag));
        
        string IMigrationMetadata.Id
        {
            get { return "201409151810361_TrackInvFlag"; }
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

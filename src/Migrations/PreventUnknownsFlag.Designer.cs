namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class PreventUnknownsFlag : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(PreventUnknownsFlag));
        
        string IMigrationMetadata.Id
        {
            get { return "201511171934168_PreventUnknownsFlag"; }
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

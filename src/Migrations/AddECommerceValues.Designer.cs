namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddECommerceValues : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddECommerceValues));
        
        string IMigrationMetadata.Id
        {
            get { return "201602101953344_AddECommerceValues"; }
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

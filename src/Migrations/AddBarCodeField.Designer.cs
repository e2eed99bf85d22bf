namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed partial class AddBarCodeField : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddBarCodeField));
        
        string IMigrationMetadata.Id
        {
            get { return "201602182003438_AddBarCodeField"; }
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

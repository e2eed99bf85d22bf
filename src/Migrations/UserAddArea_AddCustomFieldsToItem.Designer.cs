namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class UserAddArea_AddCustomFieldsToItem : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UserAddArea_AddCustomFieldsToItem));
        
        string IMigrationMetadata.Id
        {
            get { return "201801171905113_UserAddArea_AddCustomFieldsToItem"; }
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

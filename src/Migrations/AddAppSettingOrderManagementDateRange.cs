namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class AddAppSettingOrderManagementDateRange : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddAppSettingOrderManagementDateRange));
        
        string IMigrationMetadata.Id
        {
            get { return "201609142001006_AddAppSettingOrderManagementDateRange"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            AddColumn("dbo.AppSettings", "OrderManagementDateRange", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.AppSettings", "OrderManagementDateRange");
        }
    }
}

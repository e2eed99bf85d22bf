namespace TabletDirector.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class RenameRestockToReplenish : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(RenameRestockToReplenish));
        
        string IMigrationMetadata.Id
        {
            get { return "201608301637130_RenameRestockToReplenish"; }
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
            RenameColumn("dbo.Groups", "AutoNextRestock", "AutoNextReplenishment");
            RenameColumn("dbo.Groups", "EnableRestock", "EnableReplenishment");
        }
        
        public override void Down()
        {
            RenameColumn("dbo.Groups", "EnableReplenishment", "EnableRestock");
            RenameColumn("dbo.Groups", "AutoNextReplenishment", "AutoNextRestock");
        }
    }
}

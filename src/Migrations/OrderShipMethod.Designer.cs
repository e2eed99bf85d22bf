namespace TabletDirector.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class OrderShipMethod : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(OrderShipMethod));
        
        string IMigrationMetadata.Id
        {
            get { return "201410061851462_OrderShipMethod"; }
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

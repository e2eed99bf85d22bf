/*
 * Entity Framework migration that adds an Addresses table, e-commerce columns on AppSettings and
 * OrderHeaders, and a nullable link from each order header to an address, then seeds one
 * HostTriggers row. Down removes the schema changes in reverse dependency order.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddECommerceValues : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Addresses",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        FirstName = c.String(),
                        LastName = c.String(),
                        Address1 = c.String(),
                        Address2 = c.String(),
                        Address3 = c.String(),
                        City = c.String(),
                        State = c.String(),
                        PostalCode = c.String(),
                        Country = c.String(),
                        Phone = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            // The column is non-nullable, so rows already in AppSettings need a value when it is
            // added; EF supplies the type's default, false.
            AddColumn("dbo.AppSettings", "Ecommerce", c => c.Boolean(nullable: false));
            AddColumn("dbo.OrderHeaders", "ShippingCarrier", c => c.String());
            AddColumn("dbo.OrderHeaders", "ECommerceShop", c => c.String());
            // Nullable, so existing orders stay valid without an address.
            AddColumn("dbo.OrderHeaders", "AddressId", c => c.Int());
            CreateIndex("dbo.OrderHeaders", "AddressId");
            // Addresses is created earlier in Up, so the referenced table exists when this key is
            // added.
            AddForeignKey("dbo.OrderHeaders", "AddressId", "dbo.Addresses", "Id");

            // Adds one row with fixed values each time Up runs.
            Sql("INSERT INTO HostTriggers (TriggerStatus, TriggerType, QueueWriteTo, HttpMethod, DataFormat) VALUES (0, 103, 0, 0, 0);");
        }
        
        public override void Down()
        {
            // The key and index depend on AddressId and must go before the column; Addresses is
            // dropped last because the key referenced it.
            DropForeignKey("dbo.OrderHeaders", "AddressId", "dbo.Addresses");
            DropIndex("dbo.OrderHeaders", new[] { "AddressId" });
            DropColumn("dbo.OrderHeaders", "AddressId");
            DropColumn("dbo.OrderHeaders", "ECommerceShop");
            DropColumn("dbo.OrderHeaders", "ShippingCarrier");
            DropColumn("dbo.AppSettings", "Ecommerce");
            DropTable("dbo.Addresses");
        }
    }
}

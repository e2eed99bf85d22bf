/*
 * Up creates an AppSettings table and seeds it with one row holding a compartment fill percentage.
 * It then adds case size, weight and cube columns to ItemMasters and a Cube column to
 * CartCompartments. Last, it adds an optional CartTypes link on Carts. Down undoes these steps in
 * reverse order. Entity Framework reads the Id and Target members to identify this migration.
 */
namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed class CartCubing : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.AppSettings",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        CompartmentFillPercent = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);

            // This must run after CreateTable because the table has to exist. Id is an identity
            // column, so only the fill percentage is supplied.
            Sql("INSERT INTO AppSettings (CompartmentFillPercent) VALUES (75)");

            AddColumn("dbo.ItemMasters", "ItemCube", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseLength", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseWidth", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseHeight", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseWeight", c => c.Single(nullable: false));
            AddColumn("dbo.ItemMasters", "CaseCube", c => c.Single(nullable: false));
            AddColumn("dbo.CartCompartments", "Cube", c => c.Single(nullable: false));
            // CartTypeId is nullable, so existing carts can stay without a type. The foreign key
            // and the index are added only after the column they cover exists.
            AddColumn("dbo.Carts", "CartTypeId", c => c.Int());
            AddForeignKey("dbo.Carts", "CartTypeId", "dbo.CartTypes", "Id");
            CreateIndex("dbo.Carts", "CartTypeId");
        }
        
        public override void Down()
        {
            // The index and foreign key are removed before the column they depend on. The table
            // drop comes last and also removes the seeded settings row.
            DropIndex("dbo.Carts", new[] { "CartTypeId" });
            DropForeignKey("dbo.Carts", "CartTypeId", "dbo.CartTypes");
            DropColumn("dbo.Carts", "CartTypeId");
            DropColumn("dbo.CartCompartments", "Cube");
            DropColumn("dbo.ItemMasters", "CaseCube");
            DropColumn("dbo.ItemMasters", "CaseWeight");
            DropColumn("dbo.ItemMasters", "CaseHeight");
            DropColumn("dbo.ItemMasters", "CaseWidth");
            DropColumn("dbo.ItemMasters", "CaseLength");
            DropColumn("dbo.ItemMasters", "ItemCube");

            DropTable("dbo.AppSettings");
        }

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id {
			get { return "201211291648071_CartCubing"; }
		}

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source {
			get { return null; }
		}

		string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target {
			get { return Resources.GetString("Target"); }
		}
		
		private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(CartCubing));
    }
}

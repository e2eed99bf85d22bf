using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq.Expressions;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.MigrationsMaster
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Initial : DbMigration, IMigrationMetadata
    {
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Initial));
        
        string IMigrationMetadata.Id
        {
            get { return "201405121839304_Initial"; }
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
            CreateTable(
                "dbo.Sites",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        SiteName = c.String(),
                        ConnectionString = c.String(),
                        IsStandalone = c.Boolean(nullable: false),
                        Database = c.String(),
                        Server = c.String(),
                    })
                .PrimaryKey(t => t.Id);

            Sql("INSERT INTO Sites (SiteName, IsStandalone) VALUES ('LOCAL', 1)");

        }
        
        public override void Down()
        {
            DropTable("dbo.Sites");

        }
    }
}
namespace TabletDirector.MigrationsMaster
{
    using System.Data.Entity.Migrations;
    using System.Linq;

    internal sealed class Configuration : DbMigrationsConfiguration<MasterDataContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = "MigrationsMaster";
        }

        /// <summary>
        /// Adds the standalone LOCAL site the Initial migration would have inserted, pointing at the
        /// "DataContext" database.
        /// </summary>
        protected override void Seed(MasterDataContext context)
        {
            if (!context.Sites.Any())
            {
                context.Sites.Add(new Site
                {
                    SiteName = "LOCAL",
                    IsStandalone = true,
                    HostName = "localhost",
                    ApiKey = Guid.NewGuid().ToString("N"),
                    ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString
                });
                context.SaveChanges();
            }
        }
    }
}

using System.Web;
using Microsoft.AspNet.Identity.EntityFramework;
using TabletDirector.Models.DatabaseModels;
using System.Data.Entity.Migrations;
using TabletDirector.MigrationsIdentity;
using System.Data.Entity.Infrastructure;

namespace TabletDirector.Models
{
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext() : base("DataContext")
        { }

        public ApplicationDbContext(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Applies every pending identity migration to the database named by the connection string;
        /// where the identity tables are new they come from the model first.
        /// </summary>
        public static void MigrateContext(string connectionString)
        {
            var configuration = new Configuration();

            ModelDatabase.CreateIfNew(configuration, connectionString);

            var migrator = new DbMigrator(configuration);

            // The pending list is read but not used; Update applies the migrations regardless.
            var pending = migrator.GetPendingMigrations();

            migrator.Update();
        }
    }
}

using System.Data.Entity;
using System.Data.Entity.Migrations;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.MigrationsMaster;

namespace TabletDirector.Models
{
    /// <summary>
    /// The master database: one Site row per site this installation serves.
    /// </summary>
    public class MasterDataContext : DbContext
    {
        public MasterDataContext() : base("MasterDataContext")
        {
        }

        public DbSet<Site> Sites { get; set; }

        /// <summary>
        /// Brings the master database named by the connection string to the latest migration and
        /// runs the seed; a new database gets its tables from the model first.
        /// </summary>
        public static void MigrateContext(string connectionString)
        {
            var configuration = new Configuration();
            ModelDatabase.CreateIfNew(configuration, connectionString);
            new DbMigrator(configuration).Update();
        }
    }
}

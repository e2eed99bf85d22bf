/*
 * Prepares a database for a migrations configuration when it has no history for that context key
 * yet. CreateIfNew first points the passed configuration at the connection, which the caller's
 * later DbMigrator on the same configuration relies on. It then builds the tables from the model
 * and copies one history row per local migration.
 */
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;

namespace TabletDirector.Models
{
    /// <summary>
    /// The migrations can't build a new database (Init has no Up), so where a configuration's
    /// context has no migration history yet, its tables come from the model and every migration
    /// of the configuration is recorded as applied with the current model.
    /// </summary>
    internal static class ModelDatabase
    {
        /// <summary>
        /// ADO.NET invariant name used both for the migrator's target and for the raw connection
        /// factory, so both reach the same provider.
        /// </summary>
        internal const string ProviderName = "Npgsql";

        internal static void CreateIfNew(DbMigrationsConfiguration configuration, string connectionString)
        {
            configuration.TargetDatabase = new DbConnectionInfo(connectionString, ProviderName);
            // Same context type, key and assembly as the real configuration, but it looks for
            // migrations in the context's own namespace and has automatic migrations on, so its
            // Update can build the tables from the model.
            var creator = new DbMigrator(new DbMigrationsConfiguration
            {
                ContextType = configuration.ContextType,
                ContextKey = configuration.ContextKey,
                MigrationsAssembly = configuration.MigrationsAssembly,
                MigrationsNamespace = configuration.ContextType.Namespace,
                AutomaticMigrationsEnabled = true,
                TargetDatabase = configuration.TargetDatabase
            });
            // Any history row for this context key means the database already exists, and it is
            // left to the caller's own migrator.
            if (creator.GetDatabaseMigrations().Any())
            {
                return;
            }
            creator.Update();
            // The id of the history row Update just wrote, whose Model and ProductVersion the
            // copies below reuse.
            var modelMigrationId = creator.GetDatabaseMigrations().First();

            using (var connection = DbProviderFactories.GetFactory(ProviderName).CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                foreach (var migrationId in new DbMigrator(configuration).GetLocalMigrations())
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "INSERT INTO __MigrationHistory (MigrationId, ContextKey, Model, ProductVersion) " +
                            "SELECT @migrationId, ContextKey, Model, ProductVersion FROM __MigrationHistory WHERE MigrationId = @modelMigrationId AND ContextKey = @contextKey";
                        AddParameter(command, "migrationId", migrationId);
                        AddParameter(command, "modelMigrationId", modelMigrationId);
                        AddParameter(command, "contextKey", configuration.ContextKey);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static void AddParameter(DbCommand command, string name, string value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}

// Stands in for an Entity Framework 6 provider for PostgreSQL (no such provider is served here): provider services over Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Migrations.Sql;
using System.Linq;
using System.Text;
using Npgsql;

namespace EntityFramework6.PostgreSql
{
    public class PgProviderServices : DbProviderServices
    {
        public static readonly PgProviderServices Instance = new PgProviderServices();

        PgProviderServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<Func<MigrationSqlGenerator>>(() => new PgMigrationSqlGenerator(), "Npgsql"));
            AddDependencyResolver(new SingletonDependencyResolver<TableExistenceChecker>(new PgTableExistenceChecker(), "Npgsql"));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            using (var c = Open(connection, "postgres")) return c.ServerVersion;
        }

        static readonly PgProviderManifest Manifest = new PgProviderManifest();

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => Manifest;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var cmd = new NpgsqlCommand();
            cmd.CommandText = new PgSqlGenerator(cmd.Parameters).Generate(commandTree);
            foreach (var p in commandTree.Parameters)
                if (!cmd.Parameters.Contains(p.Key)) cmd.Parameters.Add(new NpgsqlParameter(p.Key, PgSqlGenerator.DbType(p.Value)));
            return CreateCommandDefinition(cmd);
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            parameter.Value = value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var c = Open(connection, "postgres"))
            using (var cmd = new NpgsqlCommand("SELECT count(*) FROM pg_database WHERE datname = @n", c))
            {
                cmd.Parameters.AddWithValue("n", DbName(connection));
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            using (var c = Open(connection, "postgres")) Exec(c, "CREATE DATABASE \"" + DbName(connection).Replace("\"", "\"\"") + "\"");
            using (var c = Open(connection, null))
            {
                // This stub also changes the new database's catalog so that an int4 value may be
                // assigned to a bool column, which CREATE DATABASE alone does not do.
                Exec(c, "UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype");
                var script = DbCreateDatabaseScript(null, storeItemCollection);
                if (script.Length > 0) Exec(c, script);
            }
        }

        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            NpgsqlConnection.ClearAllPools();
            // Pooled connections from this process are cleared first, and WITH (FORCE), which
            // needs PostgreSQL 13 or later, ends any other sessions still holding the database.
            using (var c = Open(connection, "postgres")) Exec(c, "DROP DATABASE IF EXISTS \"" + DbName(connection).Replace("\"", "\"\"") + "\" WITH (FORCE)");
        }

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            var sb = new StringBuilder();
            // Foreign keys and their indexes go into a second buffer that is appended after every
            // CREATE TABLE, so a constraint never names a table not yet created.
            var fks = new StringBuilder();
            foreach (var container in storeItemCollection.GetItems<EntityContainer>())
            {
                foreach (var set in container.BaseEntitySets.OfType<EntitySet>())
                {
                    var cols = set.ElementType.Properties.Select(p => Q(p.Name) + " "
                        + ColumnType(p.TypeName, p.StoreGeneratedPattern == StoreGeneratedPattern.Identity, p.IsMaxLength ? null : p.MaxLength, p.Precision, p.Scale)
                        + (p.Nullable ? "" : " NOT NULL"));
                    // Tables are created without a schema, in the connection's current one, while
                    // constraint names keep it through Full, e.g. schema dbo and table Orders give
                    // table "orders" and key "pk_dbo.orders".
                    sb.Append("CREATE TABLE ").Append(Q(set.Table ?? set.Name)).Append(" (").Append(string.Join(", ", cols))
                      .Append(", CONSTRAINT ").Append(Q("PK_" + Full(set))).Append(" PRIMARY KEY (")
                      .Append(string.Join(", ", set.ElementType.KeyMembers.Select(m => Q(m.Name)))).Append("));\n");
                }
                foreach (var a in container.BaseEntitySets.OfType<AssociationSet>())
                    foreach (var rc in a.ElementType.ReferentialConstraints)
                    {
                        var principal = a.AssociationSetEnds[rc.FromRole.Name].EntitySet;
                        var dependent = a.AssociationSetEnds[rc.ToRole.Name].EntitySet;
                        var cols = string.Join(", ", rc.ToProperties.Select(p => Q(p.Name)));
                        fks.Append("ALTER TABLE ").Append(Q(dependent.Table ?? dependent.Name)).Append(" ADD CONSTRAINT ")
                           .Append(Q("FK_" + Full(dependent) + "_" + Full(principal) + "_" + string.Join("_", rc.ToProperties.Select(p => p.Name))))
                           .Append(" FOREIGN KEY (").Append(cols).Append(") REFERENCES ").Append(Q(principal.Table ?? principal.Name))
                           .Append(" (").Append(string.Join(", ", rc.FromProperties.Select(p => Q(p.Name)))).Append(")")
                           .Append(rc.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE;\n" : ";\n");
                        fks.Append("CREATE INDEX ").Append(Q((dependent.Table ?? dependent.Name) + "_IX_" + string.Join("_", rc.ToProperties.Select(p => p.Name))))
                           .Append(" ON ").Append(Q(dependent.Table ?? dependent.Name)).Append(" (").Append(cols).Append(");\n");
                    }
            }
            return sb.Append(fks).ToString();
        }

        static string Full(EntitySet set) => (set.Schema ?? "dbo") + "." + (set.Table ?? set.Name);

        internal static string Q(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

        internal static string ColumnType(string storeType, bool identity, int? maxLength, byte? precision, byte? scale)
        {
            if (identity && storeType == "int4") return "serial";
            if (identity && storeType == "int8") return "bigserial";
            if (identity && storeType == "int2") return "smallserial";
            // gen_random_uuid() is built into PostgreSQL only from version 13; older servers need
            // the pgcrypto extension for it.
            if (identity && storeType == "uuid") return "uuid DEFAULT gen_random_uuid()";
            if (storeType == "varchar") return maxLength == null ? "text" : "varchar(" + maxLength + ")";
            if (storeType == "numeric") return "numeric(" + (precision ?? 18) + "," + (scale ?? 2) + ")";
            return storeType;
        }

        static string DbName(DbConnection connection) => new NpgsqlConnectionStringBuilder(connection.ConnectionString).Database;

        static NpgsqlConnection Open(DbConnection connection, string database)
        {
            var b = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
            if (database != null) b.Database = database;
            var c = ((NpgsqlConnection)connection).CloneWith(b.ConnectionString);
            c.Open();
            return c;
        }

        static void Exec(NpgsqlConnection c, string sql)
        {
            using (var cmd = new NpgsqlCommand(sql, c)) cmd.ExecuteNonQuery();
        }
    }

    // Lets EF treat an existing database without any of the model's tables as empty, so that it creates them.
    class PgTableExistenceChecker : TableExistenceChecker
    {
        public override bool AnyModelTableExistsInDatabase(ObjectContext context, DbConnection connection, IEnumerable<EntitySet> modelTables, string edmMetadataContextTableName)
        {
            var open = connection.State == ConnectionState.Open;
            if (!open) connection.Open();
            try
            {
                using (var cmd = new NpgsqlCommand("SELECT count(*) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = ANY(@n)", (NpgsqlConnection)connection))
                {
                    cmd.Parameters.AddWithValue("n", modelTables.Select(t => GetTableName(t).ToLowerInvariant()).ToArray());
                    return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
                }
            }
            finally
            {
                if (!open) connection.Close();
            }
        }
    }
}

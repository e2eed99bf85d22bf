// Stands in for an Entity Framework 6 provider for PostgreSQL (no such provider is served here): the default connection
// factory, so that a context given a plain connection string connects through Npgsql.
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using Npgsql;

namespace EntityFramework6.PostgreSql
{
    public class PgConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString);
        }
    }
}

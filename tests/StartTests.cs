/*
 * Checks that the program's own start, which the run's setup triggers with one request, has
 * created the site and master databases. It also checks that every migration class in the
 * migrations namespace is recorded in the history table, that the local site is marked standalone,
 * and that settings, host triggers and role pages were seeded.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using NUnit.Framework;

namespace TabletDirector.Tests
{
    public class StartTests
    {
        [Test]
        public void StartCreatesBothDatabasesRecordsEveryMigrationAndSeeds()
        {
            // Each DbMigration type is instantiated only to read its Id, so the history count
            // below equals the array length only when every one of those ids is recorded.
            var migrations = typeof(MigreateToLatestVersion).Assembly.GetTypes()
                .Where(t => t.Namespace == "TabletDirector.Migrations" && typeof(DbMigration).IsAssignableFrom(t))
                .Select(t => ((IMigrationMetadata)Activator.CreateInstance(t)).Id).ToArray();
            Assert.AreEqual(migrations.Length, Web.Scalar("SELECT count(*) FROM __migrationhistory WHERE migrationid = ANY(@p0)", (object)migrations));
            Assert.AreEqual(true, Web.MasterScalar("SELECT isstandalone FROM sites WHERE sitename = 'LOCAL'"));
            Assert.AreEqual(1L, Web.Scalar("SELECT count(*) FROM appsettings"));
            Assert.Greater((long)Web.Scalar("SELECT count(*) FROM hosttriggers"), 0);
            Assert.Greater((long)Web.Scalar("SELECT count(*) FROM rolepages"), 0);
        }
    }
}

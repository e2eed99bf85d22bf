/*
 * Applies every pending migration in the project's Configuration to the database when called.
 */
using System.Data.Entity.Migrations;
using TabletDirector.Migrations;

namespace TabletDirector
{
    public static class MigreateToLatestVersion
    {
        public static void MigreateLateVersion()
        {
            DbMigrator migrator = new DbMigrator(new Configuration());
            migrator.Update();
        }
    }
}

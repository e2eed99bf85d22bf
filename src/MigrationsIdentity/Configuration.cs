namespace TabletDirector.MigrationsIdentity
{
    using System.Data.Entity.Migrations;
    using TabletDirector.Models;

    internal sealed class Configuration : DbMigrationsConfiguration<ApplicationDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = "MigrationsIdentity";
        }
    }
}

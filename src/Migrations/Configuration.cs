namespace TabletDirector.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Linq;
    using TabletDirector.LocalServices;
    using TabletDirector.Models;
    using TabletDirector.Models.DatabaseModels;
    using TabletDirector.Services.DataServices;

    internal sealed class Configuration : DbMigrationsConfiguration<DataContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            MigrationsDirectory = "Migrations";
        }

        /// <summary>
        /// Adds the rows the migrations would have inserted (the settings row, one host trigger per
        /// trigger type), then the pages, roles, colours and settings of SeedDatabaseLogic.
        /// </summary>
        protected override void Seed(DataContext context)
        {
            if (!context.AppSettings.Any())
            {
                context.AppSettings.Add(new AppSettings());
                context.SaveChanges();
            }
            if (!context.HostTriggers.Any())
            {
                foreach (HostTriggerType triggerType in Enum.GetValues(typeof(HostTriggerType)))
                {
                    context.HostTriggers.Add(new HostTrigger { TriggerType = triggerType });
                }
                context.SaveChanges();
            }
            new SeedDatabaseLogic().Seed(context, new LoggerService("Configuration"));
        }
    }
}

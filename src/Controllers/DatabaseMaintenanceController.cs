/*
 * Provides maintenance pages that anonymous users may reach. UpgradeDatabase finds the current
 * site in the master database, then migrates its data schema and identity schema. It then seeds
 * the database and redirects home. DowngradeDatabase only redirects.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Services.DataServices;

namespace TabletDirector.Controllers
{
  [AllowAnonymous]
  public class DatabaseMaintenanceController : Controller
  {
    public ILoggerService LoggerService { get; set; }

    public DatabaseMaintenanceController(ILoggerService logger)
    {
      this.LoggerService = logger;
    }
    // GET: DatabaseMaintenance
    public ActionResult Index()
    {
      return View();
    }

    public ActionResult UpgradeDatabase()
    {
      RunSingleSiteMigration();
      return RedirectToAction("Index", "Home");
    }

    public ActionResult DowngradeDatabase()
    {
      return RedirectToAction("Index", "Home");
    }

    private static void RunSingleSiteMigration()
    {
      var masterDb = new MasterDataContext();
      string hostName = System.Web.HttpContext.Current.Request.Url.Host;

      Models.DatabaseModels.Site site;
      // Chooses the site as AreaController does: by host when several sites exist, otherwise the
      // single site.
      if (masterDb.Sites.Count() > 1)
      {
         site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
      }
      else
      {
        site = masterDb.Sites.FirstOrDefault();
      }

      if (site.IsStandalone)
      {
         site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
      }

      // The data schema is migrated before the identity schema, both on the same connection
      // string.
      DataContext.MigrateContext(site.ConnectionString);

      ApplicationDbContext.MigrateContext(site.ConnectionString);

      // Seeding runs after both migrations, on a new DataContext with its own logger.
      new SeedDatabaseLogic().Seed(new DataContext(site.ConnectionString), new LoggerService("DatabaseMaintenanceController"));
    }
  }
}

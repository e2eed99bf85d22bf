/*
 * Web API controller whose constructor picks a per-request database: it reads the request host,
 * looks up a site in the master data context and builds a DataContext from that site's connection
 * string. Standalone sites take the connection string named DataContext from configuration
 * instead.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using TabletDirector.LocalServices;
using TabletDirector.Models;

using System.Web.Mvc;
using TabletDirector.Models.DatabaseModels;
using System.Web;
using TabletDirector.Models.ViewModels;
using System.Configuration;

namespace TabletDirector.API
{
    public class WorksQueueController : ApiController
    {
        private ILoggerService Logger { get; set; }
        private DataContext db { get; set; }
        public WorksQueueController(ILoggerService logService, DataContext _db)
        {
            Logger = logService;

            var hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var metaDb = new MasterDataContext();
            Site site;
            // With several sites the host name must match one; with one site its host name is
            // never compared and the first site is used.
            if (metaDb.Sites.Count() > 1)
            {
                site = metaDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request with status 500 and no body, and the
                    // constructor returns before db is assigned.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription =
                        string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = metaDb.Sites.FirstOrDefault();
            }

            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            db = new DataContext(site.ConnectionString);
        }


        public ActionResult AddRepelenishment()
        {
            return null;
        }
    }
}

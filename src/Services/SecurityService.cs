/*
 * Works out a user's security level for a controller action and loads identity users, each against
 * the database of the site serving the current request. The constructor resolves the site by host
 * name from a master context it creates itself. It keeps a site data context for role-page lookups
 * and the master context for later host lookups. Both public methods resolve the site again and
 * open an identity context on its connection string, or on the configured DataContext string for a
 * standalone site, before asking a UserManager for the user.
 */
using System;
using System.Linq;
using System.Web;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using System.Configuration;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Security.Principal;

namespace TabletDirector.Services
{
    public class SecurityService : TabletDirector.Services.ISecurity
    {
        private DataContext Db { get; set; }

        private MasterDataContext masterDb { get; set; }

        private IHttpContextWrapper RequestContext { get; set; }

        public SecurityService(DataContext db, MasterDataContext masterData, IHttpContextWrapper requestContext)
        {
            var masterDataContect = new MasterDataContext();
            Site siteRecord;

            RequestContext = requestContext;

            var hostName = RequestContext.Request.Url.Host;
            // With more than one site the host must match a HostName, and a miss ends the request
            // with status 500. With one site, it is used for any host.
            if (masterDataContect.Sites.Count() > 1)
            {
                siteRecord = masterDataContect.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (siteRecord == null)
                {
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                siteRecord = masterDataContect.Sites.FirstOrDefault();
            }

            if (siteRecord.IsStandalone)
            {
                siteRecord.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            Db = new DataContext(siteRecord.ConnectionString);
            masterDb = masterDataContect;
        }

        public SecurityLevel GetSecurityLevel(string userId, string controller, string method)
        {
            var hostName = RequestContext.Request.Url.Host;
            // This lookup differs from the constructor's: it takes the first site that matches the
            // host or is standalone. If there is none, it falls back to the first site, so an
            // unknown host does not end the request here.
            var site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName || s.IsStandalone == true)
                       ?? masterDb.Sites.FirstOrDefault();
            ApplicationDbContext appsDB = null;

            if (!site.IsStandalone)
            {
                appsDB = new ApplicationDbContext(site.ConnectionString);
            }
            else
            {
                appsDB = new ApplicationDbContext(ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString);
            }

            var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(appsDB));
            var user = userManager.FindById(userId);
            if (user != null)
            {
                // The first Where runs in the database, narrowing to the user's role with each
                // row's Page loaded. After ToList, controller and action are compared upper-cased
                // in memory, so callers must pass both already upper-cased. With no matching page,
                // FirstOrDefault yields the enum's default value.
                return Db.RolePages.Include("Page").Where(rp => rp.RoleId == user.RoleId).ToList()
                                   .Where(rp => rp.RoleId == user.RoleId
                                                && rp.Page.Controller.ToUpper() == controller
                                                && rp.Page.Action.ToUpper() == method)
                                   .Select(rp => rp.SecurityLevel).FirstOrDefault();
            }
            // An id with no matching user gets SecurityLevel.None.
            return SecurityLevel.None;
        }

        public ApplicationUser GetApplicationUser(string user)
        {

            UserManager<ApplicationUser> userManager = null;

            var hostName = RequestContext.Request.Url.Host;
            var site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName || s.IsStandalone == true)
                       ?? masterDb.Sites.FirstOrDefault();
            ApplicationDbContext appsDB = null;

            if (!site.IsStandalone)
            {
                appsDB = new ApplicationDbContext(site.ConnectionString);
            }
            else
            {
                appsDB = new ApplicationDbContext(ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString);
            }
            userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(appsDB));
            // UserManager returns null when no user has this id.
            return userManager.FindById(user);
        }
    }
}

/*
 * Resolves the site for the current request and opens that site's database, and offers pack-slip
 * generators that return an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Web;
using DocumentServices;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;

namespace TabletDirector.Services
{
    public class PrintingService
    {
        private DocumentUtilities _merger;
        private DataContext Db;
        protected Site Site { get; set; }
        

        /// <summary>
        /// The site is matched by request host only when the master database holds more than one
        /// site. If no site matches, the request is ended with a 500 and the constructor returns
        /// early, leaving Db unset.
        /// </summary>
        public PrintingService(IHttpContextWrapper requestContext)
        {
            _merger = new DocumentUtilities();
            var hostName = requestContext.Request.Url.Host;
            var masterDb = new MasterDataContext();
            if (masterDb.Sites.Count() > 1)
            {
                Site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (Site == null)
                {
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription =
                        $"This site [{hostName}] is not yet setup.  Contact your support administrator.";
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
                Site = masterDb.Sites.FirstOrDefault();
            
            // Standalone sites use the DataContext connection string from configuration in place
            // of the one stored for the site.
            if(Site.IsStandalone)
                Site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            Db = new DataContext(Site.ConnectionString);
        }

        /// <summary>
        /// Both generator methods return an empty string.
        /// </summary>
        public string GenerateOrderPackSlip(string orderId)
        {
            var order = Db.OrderHeaders.Where(o=>o.OrderNumber == orderId);
            return "";

        }

        public string GenerateBatchPackSlipts(string batch)
        {
            return "";
        }
    }
    
}

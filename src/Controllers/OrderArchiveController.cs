/*
 * Serves an archive of picked order lines from the database of the site that matches the request's
 * host name. The constructor resolves that site and opens its DataContext before any action runs,
 * and every action reads through it. The filter action narrows the archive, sorts it by creation
 * time, and then either exports all matches as CSV or returns one page as a partial view. The
 * three suggest actions return up to ten distinct prefix matches for autocomplete.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System.Web;
using System.IO;
using MvcPaging;

namespace TabletDirector.Controllers
{
    public class OrderArchiveController : Controller
    {
        /// <summary>
        /// Connection to the resolved site's database, created in the constructor and disposed with
        /// the controller.
        /// </summary>
        private DataContext Db { get; set; }

        /// <summary>
        /// Builds Db from the master site list; the injected _Db parameter is not used.
        /// </summary>
        public OrderArchiveController(DataContext _Db)
        {

            // Get site for this host
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;

            MasterDataContext db = new MasterDataContext();
            Site site;
            // With more than one site, the host name must match a site; with one site, that site
            // is used whatever the host.
            if (db.Sites.Count() > 1)
            {
                site = db.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request with status 500 and an empty body, and the
                    // constructor returns without setting Db.
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = db.Sites.FirstOrDefault();
            }

            // A standalone site uses the local DataContext connection string from configuration
            // instead of its stored one.
            if (site.IsStandalone)
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;

            Db = new DataContext(site.ConnectionString);
        }

        [RolePermission]
        public ViewResult Index()
        {
            return View();
        }

        [NoCache]
        public ActionResult ArchiveListByFilter(int page = 1, string Order = null, string Item = null, string Lot = null, DateTime? FromDate = null, DateTime? ToDate = null, bool doExport = false)
        {
            // The page size comes from per-request settings stored in HttpContext.Items under
            // "settings".
            int pageSize = ((AppSettings)this.HttpContext.Items["settings"]).ReportPageSize;

            IQueryable<OrderArchive> query = Db.OrderArchives.AsQueryable();


            // Each supplied filter adds a substring match, and all filters combine as AND; null
            // filters are skipped.
            if (Order != null)
                query = query.Where(o => o.OrderNumber.Contains(Order));

            if (Item != null)
                query = query.Where(o => o.ItemNumber.Contains(Item));

            if (Lot != null)
                query = query.Where(o => o.LotNumber.Contains(Lot));



            if (FromDate.HasValue)
                query = query.Where(o => o.CreateDateTime >= FromDate);



            if (ToDate.HasValue)
            {
                // add a day so records on the given day are not excluded
                ToDate = ToDate.Value.AddDays(1).AddTicks(-1); // remove a tick so we do not delve into the next day

                // For example, a ToDate at midnight becomes one tick before the next midnight, so
                // rows created at any time on that day pass.
                query = query.Where(o => o.CreateDateTime <= ToDate);
            }


            // Sorting by creation time fixes the row order for both the export and paging.
            query = query.OrderBy(a => a.CreateDateTime);

            // Export
            if (doExport)
            {
                var lines = new System.Text.StringBuilder();
                lines.AppendLine("OrderNumber,LineNumber,ItemNumber,QuantityPicked,LotNumber,PickedBy,VerifiedBy,Created");
                // The export ignores paging and writes every match; text fields are quoted and
                // numbers are written bare.
                foreach (var o in query.ToList())
                {
                    string line = $"\"{o.OrderNumber}\",{o.LineNumber},\"{o.ItemNumber}\",{o.QuantityPicked},\"{o.LotNumber}\",\"{o.PickedBy}\",\"{o.VerifiedBy}\",\"{o.CreateDateTime}\"";
                    lines.AppendLine(line);
                }

                return File(new System.Text.UTF8Encoding().GetBytes(lines.ToString()), "text/csv", "OrderArchive.csv");
            }
            // End Export 

            MvcPaging.IPagedList<OrderArchive> archives = query.ToPagedList(page - 1, pageSize);

            // The one-based page was turned into the zero-based index ToPagedList expects, so page
            // 1 maps to index 0.
            return PartialView("_ArchiveList", archives);
        }

        public ActionResult SuggestOrder(string term)
        {
            // Matching ignores case; results are distinct order numbers sent as label/id pairs,
            // capped at ten, and GET is allowed.
            var query = Db.OrderArchives.Where(o => o.OrderNumber.ToLower().StartsWith(term.ToLower())).OrderBy(o => o.OrderNumber);

            var result = query.Select(l => new { label = l.OrderNumber, id = l.OrderNumber }).Distinct().Take(10);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SuggestItem(string term)
        {
            // Same prefix, distinct and cap-of-ten rules as SuggestOrder, applied to item numbers.
            var query = Db.OrderArchives.Where(l => l.ItemNumber.ToLower().StartsWith(term.ToLower())).OrderBy(l => l.ItemNumber);

            var result = query.Select(l => new { label = l.ItemNumber, id = l.ItemNumber }).Distinct().Take(10);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        public ActionResult SuggestLot(string term)
        {
            // Same prefix, distinct and cap-of-ten rules as SuggestOrder, applied to lot numbers.
            var query = Db.OrderArchives.Where(l => l.LotNumber.ToLower().StartsWith(term.ToLower())).OrderBy(l => l.LotNumber);

            var result = query.Select(l => new { label = l.LotNumber, id = l.LotNumber }).Distinct().Take(10);
            return Json(result, JsonRequestBehavior.AllowGet);
        }


        protected override void Dispose(bool disposing)
        {
            // Releases the site database connection before the base controller is disposed.
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}

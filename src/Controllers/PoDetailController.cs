/*
 * Handles creating, editing and deleting purchase-order detail lines and deleting their receipts,
 * for whichever site the request's host name maps to. The constructor resolves that site from the
 * master database and opens a per-site DataContext plus the first AppSettings row, and every
 * action works through that context. Actions check rights through SecurityService, need
 * SecurityLevel.Edit to change data, and mostly send the user back to the parent PoHeader edit
 * page. Deleting a receipt also sends a negative-quantity message to the host and writes a history
 * log on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Services;
using TabletDirector.LocalServices;
using System.Threading;
using System.Data.SqlClient;
using System.Configuration;
using TabletDirector.Filters;
using Microsoft.AspNet.Identity;
using System.Data.Entity;

namespace TabletDirector.Controllers
{
    [Authorize]
    public class PoDetailController : Controller
    {
        /// <summary>
        /// Built in the constructor from the resolved site's connection string; the injected _Db
        /// argument is not stored.
        /// </summary>
        private DataContext Db { get; set; }
        private ISecurity SecurityService { get; set; }
        private HostService HostService { get; set; }
        private Site site { get; set; }
        private AppSettings Settings { get; set; }

        /// <summary>
        /// With more than one site row, the site must match the request host exactly; with one or
        /// none, the first row is taken. On no match the response is ended with a 500 and the
        /// constructor returns early, so Db, SecurityService, HostService and Settings stay unset.
        /// </summary>
        public PoDetailController(DataContext _Db, ISecurity security, HostService hostService)
        {
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;
            var masterDb = new MasterDataContext();
            if (masterDb.Sites.Count() > 1)
            {
                site = masterDb.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
                site = masterDb.Sites.FirstOrDefault();

            // Standalone sites ignore their stored connection string and use the "DataContext"
            // entry from the application config instead.
            if (site.IsStandalone)
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;

            Db = new DataContext(site.ConnectionString);
            SecurityService = security;
            HostService = hostService;
            // Only the first AppSettings row is read; its TimeZone feeds ConvertToTimeZone.
            Settings = Db.AppSettings.First();
        }

        [RolePermission]
        public ActionResult Create(int id)
        {

            // get user permissions
            bool permission = false;
            var userId = User.Identity.GetUserId();
            // Only SecurityLevel.Edit grants access; any other level redirects to the error page
            // before the form is built.
            if (SecurityService.GetSecurityLevel(userId, "PODETAIL", "CREATE") == SecurityLevel.Edit)
            {
                permission = true;
            }
            if (permission == false)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to create item");
            }
            ViewBag.CanEdit = permission;

            // no edit permissions should not be here
            ViewBag.ItemMasterId = new SelectList(Db.ItemMasters, "Id", "ItemNumber");
            var lineNum = 1;
            var poHeader = Db.PoHeaders.Find(id);
            if (poHeader.PoDetails.Count > 0)
            {
                lineNum = (from pod in poHeader.PoDetails select pod.LineNumber).Max() + 1;
            }
            var viewModel = new PoDetail
            {
                LineNumber = lineNum,
                PoHeaderId = id
            };

            //pass in new model to avoid error with .net trying to resubmit form on back key pressed
            return View(viewModel);
        }

        [HttpPost]
        [RolePermission]
        public ActionResult Create(PoDetail podetail)
        {
            // The item is checked before model validation; an unknown ItemMasterId redirects back
            // to the GET Create with an errorMessage route value instead of showing validation
            // errors.
            var itemMaster = Db.ItemMasters.Find(podetail.ItemMasterId);
            if (itemMaster == null)
                return RedirectToAction("Create", new { id = podetail.PoHeaderId, errorMessage = "Not a valid item" });

            if (ModelState.IsValid)
            {
                Db.PoDetails.Add(podetail);
                Db.SaveChanges();
                return RedirectToAction("Edit", "PoHeader", new { id = podetail.PoHeaderId });
            }

            // Dropdowns are rebuilt because ViewBag does not survive the post; the current item
            // stays selected.
            ViewBag.ItemMasterId = new SelectList(Db.ItemMasters, "Id", "ItemNumber", podetail.ItemMasterId);
            ViewBag.ReceivedLocationId = new SelectList(Db.Locations, "Id", "Name");
            ViewBag.PoHeaderId = podetail.PoHeaderId;

            return View(podetail);
        }

        [Authorize]
        [RolePermission]
        public ActionResult Edit(int id = 0)
        {
            // Receipts are eager-loaded so the view can list them from the same query.
            PoDetail podetail = Db.PoDetails.Include(pod => pod.PoDetailReceipts).FirstOrDefault(pod => pod.Id == id);
            if (podetail == null)
            {
                return HttpNotFound();
            }
            ViewBag.PoHeaderId = new SelectList(Db.PoHeaders, "Id", "PoNumber", podetail.PoHeaderId);
            ViewBag.ItemMasterId = new SelectList(Db.ItemMasters, "Id", "ItemNumber", podetail.ItemMasterId);
            // get user permissions
            bool permission = false;
            var userId = User.Identity.GetUserId();
            // The page still renders without edit rights; CanEdit only tells the view whether to
            // allow changes.
            if (SecurityService.GetSecurityLevel(userId, "PODETAIL", "EDIT") == SecurityLevel.Edit)
            {
                permission = true;
            }
            ViewBag.CanEdit = permission;
            return View(podetail);
        }

        [HttpPost]
        public ActionResult Edit(PoDetail podetail)
        {
            // The post checks the EDIT right again on its own, independently of what the GET page
            // showed.
            if (SecurityService.GetSecurityLevel(User.Identity.GetUserId(), "PODETAIL", "EDIT") != SecurityLevel.Edit)
            {
                return new RedirectResult("~/Home/Error?alertError=You do not have permission to edit item");
            }
            if (ModelState.IsValid)
            {
                // Marking the posted entity Modified attaches it and writes every mapped column,
                // so fields missing from the form are saved with their posted default values.
                Db.Entry(podetail).State = EntityState.Modified;
                Db.SaveChanges();
                return RedirectToAction("Edit", "PoHeader", new { id = podetail.PoHeaderId });
            }
            ViewBag.PoHeaderId = new SelectList(Db.PoHeaders, "Id", "PoNumber", podetail.PoHeaderId);
            ViewBag.ItemMasterId = new SelectList(Db.ItemMasters, "Id", "ItemNumber", podetail.ItemMasterId);
            return View(podetail);
        }


        [RolePermission]
        public ActionResult Delete(int id)
        {
            if (id == 0)
                return RedirectToAction("Edit", "PoDetail", new { id = id, errorMessage = "Error deleting null record" });

            // No permission check here; the confirmation page just shows whatever Find returns.
            PoDetail podetail = Db.PoDetails.Find(id);
            return View(podetail);
        }
        
        [RolePermission]
        public ActionResult DeleteReciept(int id)
        {
            PoDetailReceipt poDetailReceipt = Db.PoDetailReceipts.Find(id);
            // get user permissions
            bool permission = false;
            var userId = User.Identity.GetUserId();
            // Uses its own permission key, so delete-receipt rights are granted apart from edit
            // rights.
            if (SecurityService.GetSecurityLevel(userId, "PODETAIL", "DELETERECIEPT") == SecurityLevel.Edit)
            {
                permission = true;
            }
            ViewBag.CanEdit = permission;
            return View(poDetailReceipt);
        }


        [HttpPost, ActionName("DeleteReciept")]
        [RolePermission]
        public ActionResult DeleteRecieptConfirmed(int id)
        {
            var r = Db.PoDetailReceipts.Find(id);
            // A receipt cannot be removed once any positive quantity has been put away or its
            // status is Putaway; both conditions are checked.
            if(r.Putaways.Sum(p => p.Quantity) > 0 || r.Status == PoDetailReceiptStatus.Putaway )
                return RedirectToAction("Edit", "PoDetail", new { id = r.PoDetailId, errorMessage = "Cannot delete reciept that has been putaway" });

            // Captured before the receipt is removed, because the redirect needs the parent detail
            // id afterwards.
            var poDetailId = r.PoDetailId;
            var podetail = r.PoDetail;

            // The host message reverses the receipt: a received quantity of 12 is sent as -12.
            // Putaway locations and users are comma-joined, and both are null when there are no
            // putaways.
            var hostMsg = new PoReceive
            {
                PoNumber = podetail.PoHeader.PoNumber,
                BolNumber = podetail.PoHeader.BolNumber,
                LineNumber = podetail.LineNumber,
                ItemNumber = podetail.ItemMaster.ItemNumber,
                ItemDescription = podetail.ItemMaster.ItemDescription,
                Quantity = r.ReceivedQuantity * -1,
                UOM = r.UOM,
                LotNumber = r.LotNumber,
                SerialNumber = r.SerialNumber,
                Location = r.Putaways.Count > 0 ? string.Join(",", r.Putaways.Select(p => p.PutawayLocation.Name)) : null,
                User = r.Putaways.Count > 0 ? string.Join(",", r.Putaways.Select(p => p.PutawayUser.UserName)) : null,
                HostId = r.PoDetail.HostId
            };

            // The history row is written on its own thread with its own DataContext, since the
            // request's Db is disposed with the controller. Only values copied into hostMsg and
            // the site are used, and exceptions are only traced, so a failed log never affects the
            // response.
            var historyThread = new Thread(() =>
            {
                try
                {
                using (var historyDb = new DataContext(site.ConnectionString))
                {
                    var historyLog = new HistoryLog
                    {
                        PoNumber = hostMsg.PoNumber,
                        BolNumber = hostMsg.BolNumber,
                        ItemNumber = hostMsg.ItemNumber,
                        ItemDescription = hostMsg.ItemDescription,
                        Qty1 = hostMsg.Quantity.ToString(),
                        Lot = hostMsg.LotNumber,
                        Serial = hostMsg.SerialNumber,
                        Location1 = hostMsg.Location,
                        User = hostMsg.User,
                        Type = HistoryLogRecordType.PoRecieveComplete,
                        RecordDateTime = ConvertToTimeZone(DateTime.Now),
                        UOM = hostMsg.UOM.ToString(),
                        Attributes = hostMsg.HostId
                    };
                    historyDb.HistoryLogs.Add(historyLog);
                    historyDb.SaveChanges();
                }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            historyThread.Start();

            // The host is notified before the local delete; if this call throws, the receipt
            // removal below is not reached.
            HostService.SendPoReceive(hostMsg);

            Db.PoDetailReceipts.Remove(r);
            Db.SaveChanges();
            return RedirectToAction("Edit", "PoDetail", new { id = poDetailId });
        }

        private DateTime ConvertToTimeZone(DateTime dateTime)
        {
            // Converts server-local time to the zone id stored in settings; FindSystemTimeZoneById
            // throws when that id is not a known system zone.
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone));
        }

        [HttpPost, ActionName("Delete")]
        [RolePermission]
        public ActionResult DeleteConfirmed(int id)
        {

            PoDetail podetail = Db.PoDetails.Find(id);
            // The header id is kept before removal so the redirect can return to the parent
            // purchase order.
            var poHeaderId = podetail.PoHeaderId;

            Db.PoDetails.Remove(podetail);
            Db.SaveChanges();
            return RedirectToAction("Edit", "PoHeader", new { id = poHeaderId });
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the per-site context created in the constructor.
            Db.Dispose();
            base.Dispose(disposing);
        }
    }

}

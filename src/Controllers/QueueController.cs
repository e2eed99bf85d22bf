/*
 * Serves a tenant's work-queue pages and JSON feeds, letting users list, create, edit, delete and
 * bulk-update queue records. The constructor picks the tenant site for the request's host name
 * from the master database, or takes the only site when there is just one. For standalone sites it
 * uses the configured connection string, then loads that tenant's AppSettings. Most actions open a
 * fresh DataContext on site.ConnectionString; the Create post and ClearActiveFlag use the injected
 * Db instead. SaveAction applies one named action to many records through ProcessAction and
 * commits them with a single SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ImportModels;
using TabletDirector.Services;
using Device = TabletDirector.Models.DatabaseModels.Device;
using Location = TabletDirector.Models.DatabaseModels.Location;
using QueueOperation = TabletDirector.Models.DatabaseModels.QueueOperation;
using QueueStatus = TabletDirector.Models.DatabaseModels.QueueStatus;
using QueueRecordState = TabletDirector.Models.DatabaseModels.QueueRecordState;

namespace TabletDirector.Controllers
{
    public class QueueController : Controller
    {
        /// <summary>
        /// Passed into API.WorkQueueController when a record is created.
        /// </summary>
        private ILoggerService _logger;
        private ISecurity SecurityService { get; set; }
        public AppSettings Settings { get; set; }
        /// <summary>
        /// Resolved per request in the constructor; every tenant-database action depends on it
        /// being set.
        /// </summary>
        public Site site { get; set; }
        /// <summary>
        /// Injected context, used only by the Create post and ClearActiveFlag.
        /// </summary>
        DataContext Db { get; set; }

        public QueueController(ISecurity security, DataContext db, ILoggerService logService)
        {
            _logger = logService;
            
            string hostName = System.Web.HttpContext.Current.Request.Url.Host;

            var sites = new MasterDataContext();

            SecurityService = security;
            Db = db;

            // With several tenants the site must match the request host exactly; with one tenant
            // the host name is ignored.
            if (sites.Sites.Count() > 1)
            {
                site = sites.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    //view doesn't exist to route to so return a error
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    // No site matches this host, so the response is finished as a 500 with
                    // suppressed content. The early return leaves site and Settings unset.
                    System.Web.HttpContext.Current.Response.StatusDescription = "This site [" + hostName + "] is not yet setup.  Contact your support administrator.";
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else ////single tenant, get that site and get the connection string
                site = sites.Sites.FirstOrDefault();

            // Standalone sites overwrite the stored connection string in memory with the
            // web.config "DataContext" entry; the Site entity is not saved.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            // First() throws if the tenant database has no AppSettings row.
            using (var tenantDb = new DataContext(site.ConnectionString))
                Settings = tenantDb.AppSettings.First();
        }

        [RolePermission]
        public ActionResult Index()
        {
            // CanEdit becomes true only for SecurityLevel.Edit; any other level gives the view a
            // read-only flag.
            var canEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            var securityLevel = SecurityService.GetSecurityLevel(userId, "QUEUE", "INDEX");
            if (securityLevel == SecurityLevel.Edit) canEdit = true;

            ViewBag.CanEdit = canEdit;

            using (var tenantDb = new DataContext(site.ConnectionString))
            {
                // Leaves out the placeholder location named by DummylocationName ("UNKNOWN").
                ViewBag.Locations = tenantDb.Locations.Where(l => l.Name != DummylocationName).OrderBy(l=>l.Name).ToList();
                ViewBag.Devices = tenantDb.Devices.ToList();
                // Page size comes from the settings object in HttpContext.Items under "settings",
                // not from the Settings property.
                var settings = (AppSettings) HttpContext.Items["settings"];
                ViewBag.PageSize = settings.ReportPageSize;
                return View();
            }
        }

        /// <summary>
        /// status and type are integer enum values. For example, status equal to
        /// (int)QueueStatus.Hold returns every record with Hold set, whatever its Status.
        /// </summary>
        public ActionResult QueueItems(int? status, int? type)
        {
            var tenantDb = new DataContext(site.ConnectionString);

            IQueryable<Queue> queryable = null;

            queryable = tenantDb.QueueRecords; 

            if (status.HasValue)
            {
                if (status == ((int)QueueStatus.Hold))
                {
                    queryable = queryable.Where(q=> q.Hold);
                }
                else
                {
                    // The cast goes into a local first, so the Where clause compares against a
                    // plain enum value.
                    var stat = (QueueStatus) status.Value;
                    queryable = queryable.Where(q => q.Status == stat);
                }   
            }

            if (type.HasValue)
            {
                var typ = (QueueOperation)type.Value;
                queryable = queryable.Where(q => q.Operation == typ);
            }

            // ToList runs the query here, so the projection below runs in memory and ToString and
            // ToUOMString need no SQL translation.
            var queryables = queryable.OrderBy(q => q.RecordDateTime).ToList();

            // Missing relations become empty strings, PickSequence becomes -1 when there is no
            // location, and PutawayZone falls back to a single space. Value repeats Id.
            var list = queryables.Select(n => new QueueDisplay()
            {
                Id = n.Id,
                Qty = n.Qty,
                Device = n.Device != null ? n.Device.Name : "",
                Item = n.ItemMaster != null ? n.ItemMaster.ItemNumber : "",
                ItemDescription = n.ItemMaster != null ? n.ItemMaster.ItemDescription : "",
                Location = n.Location != null ? n.Location.DisplayName : "",
                Zone = n.Location != null ? (n.Location.Zone != null ? n.Location.Zone.Name : "") : "",
                Operation = n.Operation.ToString(),
                State = n.State.ToString(),
                Status = n.Status.ToString(),
                UOM = n.UOM.ToUOMString(),
                LastUpdated = n.ModifiedDateTime,
                RecordDateTime = n.RecordDateTime,
                Hold = n.Hold,
                Value = n.Id,
                OnDevice = n.OnDevice,
                Priority = n.Priority,
                ReplenishZone = n.Zone != null ? n.Zone.Name : "",
                PickSequence = n.Location != null ? n.Location.PickSequence : -1,
                PutawayZone = n.ItemMaster != null ? (n.ItemMaster.PutawayZone != null ? n.ItemMaster.PutawayZone.Name : " ") : " "
            });

            return Content(Newtonsoft.Json.JsonConvert.SerializeObject((list)), "application/json");
        }

        [RolePermission]
        public ActionResult Create()
        {
            var canEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            var securityLevel = SecurityService.GetSecurityLevel(userId, "QUEUE", "CREATE");
            if (securityLevel == SecurityLevel.Edit) canEdit = true;

            ViewBag.CanEdit = canEdit;

            var tenantDb = new DataContext(site.ConnectionString);
            ViewBag.DeviceId = new SelectList(tenantDb.Devices, "Id", "Name");
            ViewBag.LocationId = new SelectList(tenantDb.Locations.Where(l => l.Name != DummylocationName).OrderBy(l => l.Name), "Id", "Name");
            ViewBag.ItemMasterId = new SelectList(tenantDb.ItemMasters, "Id", "ItemDescription");

            return View(new Queue());
        }

        [HttpPost]
        [RolePermission]
        [ValidateAntiForgeryToken]
        public ActionResult Create(Queue queue)
        {
            // The import record names items and locations by item number and location name, so the
            // posted ids are looked up first.
            ItemMaster item = null;
            Location loc = null;
            if (queue.ItemMasterId != null)
                item = Db.ItemMasters.Find(queue.ItemMasterId);
            if (queue.LocationId != null)
                loc = Db.Locations.Find(queue.LocationId);

            var wqc = new API.WorkQueueController(_logger, Db);
            var rec = new ImportWorkQueueRecord()
            {
                Hold = queue.Hold,
                ItemNumber = item != null ?  item.ItemNumber: "",
                Location = loc != null ? loc.Name : "",
                Priority = queue.Priority,
                Qty = queue.Qty,
                UOM = queue.UOM,
            };
            ImportResponse resp = null;
            // Only CycleCount and Replenishment are routed to WorkQueueController.
            switch (queue.Operation)
            {
                case QueueOperation.CycleCount:
                    resp = wqc.AddCycleCount(rec);
                    break;
                case QueueOperation.Replenishment:
                    resp = wqc.AddRepelenishment(rec);
                    break;
            }

            // An ErrorCode of 0 means the record was added. Any other code sends its message back
            // to Index as the "message" route value.
            if (resp.ErrorCode == 0)
            {
                return RedirectToAction("Index");
            }
            
            return RedirectToAction("Index", "Queue", new { message = resp.Message});
        }

        [RolePermission]
        public ActionResult Edit(int? id)
        {
            // A missing id goes back to the list, where Delete instead returns BadRequest.
            if (!id.HasValue)
                return RedirectToAction("Index");
            

            var canEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            var securityLevel = SecurityService.GetSecurityLevel(userId, "QUEUE", "EDIT");
            if (securityLevel == SecurityLevel.Edit) canEdit = true;

            ViewBag.CanEdit = canEdit;

            var tenantDb = new DataContext(site.ConnectionString);
            var queueItem = tenantDb.QueueRecords.Find(id);
            if (queueItem == null)
            {
                return HttpNotFound();
            }
            ViewBag.ItemMasterId = new SelectList(tenantDb.ItemMasters, "Id", "ItemDescription", queueItem.ItemMasterId);
            ViewBag.DeviceId = new SelectList(tenantDb.Devices, "Id", "Name", queueItem.DeviceId);
            ViewBag.LocationId = new SelectList(tenantDb.Locations.Where(l => l.Name != DummylocationName), "Id", "Name", queueItem.LocationId);
            ViewBag.OrderDetailId = new SelectList(tenantDb.OrderDetails, "Id", "Notes", queueItem.OrderDetailId);
            return View(queueItem);
        }

        [HttpPost]
        [RolePermission]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Queue queue)
        {
            var tenantDb = new DataContext(site.ConnectionString);
            if (ModelState.IsValid)
            {
                // AsNoTracking keeps the original out of the context, so the posted entity with
                // the same key can be attached below without a tracking conflict.
                var oldrecord = tenantDb.QueueRecords.AsNoTracking().FirstOrDefault(q => q.Id == queue.Id);
                // Keeps the original creation time whatever value was posted; ModifiedDateTime
                // takes server local time.
                queue.RecordDateTime = oldrecord.RecordDateTime;
                queue.ModifiedDateTime = DateTime.Now;
                // Marks every property modified, so all columns are overwritten with the posted
                // values.
                tenantDb.Entry(queue).State = EntityState.Modified;
                tenantDb.SaveChanges();
                return RedirectToAction("Index");
            }
            // Invalid input redisplays the form with the dropdowns reselected from the posted
            // values.
            var canEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            var securityLevel = SecurityService.GetSecurityLevel(userId, "QUEUE", "EDIT");
            if (securityLevel == SecurityLevel.Edit) canEdit = true;

            ViewBag.CanEdit = canEdit;
            ViewBag.ItemMasterId = new SelectList(tenantDb.ItemMasters, "Id", "ItemDescription", queue.ItemMasterId);
            ViewBag.DeviceId = new SelectList(tenantDb.Devices, "Id", "Name", queue.DeviceId);
            ViewBag.LocationId = new SelectList(tenantDb.Locations.Where(l => l.Name != DummylocationName), "Id", "Name", queue.LocationId);
            ViewBag.OrderDetailId = new SelectList(tenantDb.OrderDetails, "Id", "Notes", queue.OrderDetailId);
            return View(queue);
        }

        [RolePermission]
        public ActionResult Delete(int? id)
        {
            var canEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            var securityLevel = SecurityService.GetSecurityLevel(userId, "QUEUE", "DELETE");
            if (securityLevel == SecurityLevel.Edit) canEdit = true;

            ViewBag.CanEdit = canEdit;

            if (id == null)
            {
                // A null id returns 400 rather than redirecting.
                return new HttpStatusCodeResult(HttpStatusCode.BadRequest);
            }
            var tenantDb = new DataContext(site.ConnectionString);
            var queueItem = tenantDb.QueueRecords.Find(id);
            if (queueItem == null)
            {
                return HttpNotFound();
            }
            return View(queueItem);
        }

        /// <summary>
        /// ActionName("Delete") maps the confirmation POST to the same URL as the Delete GET.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        [RolePermission]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            using (var tenantDb = new DataContext(site.ConnectionString))
            {
                var queueItem = tenantDb.QueueRecords.Find(id);
                tenantDb.QueueRecords.Remove(queueItem);
                tenantDb.SaveChanges();
            }
            return RedirectToAction("Index");
        }

        /// <summary>
        /// Requires Edit level on QUEUE/INDEX before any bulk change runs.
        /// </summary>
        [HttpPost]
        [RolePermission("QUEUE", "INDEX", SecurityLevel.Edit)]
        [ValidateAntiForgeryToken]
        public ActionResult SaveAction(SaveQueueActionData data)
        {
            var tenantDb = new DataContext(site.ConnectionString);
            var errs = new List<ErrorCheck>();

            // A null id array counts as empty; ids with no matching record are skipped silently.
            foreach (var queueId in data.queueId ?? new int[0])
            {
                var record = tenantDb.QueueRecords.Find(queueId);
                if (record != null)
                {
                    // Records on a device are never changed here. Each one adds a message, even
                    // though HasError is false.
                    if (record.OnDevice)
                    {
                        var err = new ErrorCheck()
                        {
                            ErrorMessage = $"Record {record.Id} is on device",
                            HasError = false
                        };
                        errs.Add(err);
                        continue;
                    }
                    var errMessage = ProcessAction(tenantDb, record, data.actionMethod, data.device, data.location, data.priority);
                    if (errMessage != null)
                    {
                        errs.Add(errMessage);
                    }
                }
            }

            // One SaveChanges commits every record's changes, including removals, after the loop.
            tenantDb.SaveChanges();
            // Messages are joined with CRLF into {message, text: true}. For example, if record 5
            // is on device and record 7 is not, 7 is updated and the reply reads "Record 5 is on
            // device". With no messages the empty list serializes as "[]".
            if (errs.Count > 0)
            {
                var errors = errs.Select(e => e.ErrorMessage);
                var msg = string.Join("\r\n", errors.ToArray());
                return Content(Newtonsoft.Json.JsonConvert.SerializeObject((new { message = msg, text = true})), "application/json");
            }
            return Content(Newtonsoft.Json.JsonConvert.SerializeObject((errs)), "application/json");
        }

        /// <summary>
        /// Changes the tracked record in place; SaveAction saves later. An unknown action string
        /// changes nothing, and every path returns null.
        /// </summary>
        private ErrorCheck ProcessAction(DataContext db, Queue record, string action, int? device, int? location, int? priority)
        {
            switch (action)
            {
                case "assign":
                    // assign, location and priority leave the record untouched when their value is
                    // missing.
                    if (!device.HasValue ) break;
                    record.DeviceId = device;
                    record.Status = QueueStatus.Assigned;
                    break;
                case "unassign":
                    record.DeviceId = null;
                    // Clears the navigation property as well as the key, so a loaded Device cannot
                    // set DeviceId again on save. The record also goes back to
                    // Available/NotStarted.
                    record.Device = null;
                    record.Status = QueueStatus.Available;
                    record.State = QueueRecordState.NotStarted;
                    break;
                case "complete":
                    record.Status = QueueStatus.Complete;
                    break;
                case "release":
                    record.Hold = false;
                    break;
                case "hold":
                    record.Hold = true;
                    break;
                case "location":
                    if (!location.HasValue) break;
                    record.LocationId = location;
                    break;
                case "delete":
                    // Only marks the record for removal; it is deleted when SaveAction calls
                    // SaveChanges.
                    db.QueueRecords.Remove(record);
                    break;
                case "priority":
                    if (!priority.HasValue) break;
                    record.Priority = priority.Value;
                    break;
            }

            return null;
        }

        /// <summary>
        /// Clears OnDevice so SaveAction will act on the record again, then reopens its edit page.
        /// </summary>
        public ActionResult ClearActiveFlag(int id)
        {
            var tenantDb = Db;
            var item = tenantDb.QueueRecords.Find(id);
            item.OnDevice = false;
            Db.SaveChanges();

            return RedirectToAction("Edit", new { id = id });
        }

        private DateTime ConvertToTimeZone(DateTime dateTime)
        {
            // Settings.TimeZone must be a system time zone id; FindSystemTimeZoneById throws for
            // an unknown id.
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById(Settings.TimeZone));
        }

        /// <summary>
        /// Name of the placeholder location left out of every location list in this controller.
        /// </summary>
        internal const string DummylocationName = "UNKNOWN";

        /// <summary>
        /// Bound from the SaveAction request body; the lowercase property names are the field names
        /// the binder matches.
        /// </summary>
        public class SaveQueueActionData
        {
            public int[] queueId { get; set; }
            public string actionMethod { get; set; }
            public int? device { get; set; }
            public int? location { get; set; }
            public int? priority { get; set; }
        }
    }
}

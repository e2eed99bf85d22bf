/*
 * Collects the lookup data that the PackOne batch-building page needs and hands it to the view
 * through ViewBag, then returns that view with no model. The lists come from database queries:
 * pick-zone names, distinct order-header values, a cart list, devices and eligible batches. Page
 * size, custom field labels and an edit flag come from request settings, stored labels and the
 * user's security level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using CsvHelper;
using CsvHelper.Configuration;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using WebGrease.Css.Extensions;
using System.Web.Http.Results;
using Kendo.DynamicLinq;
using System.Data.Entity.Core;
using System.Data.Entity;
using MvcPaging;
using Newtonsoft.Json;
using Microsoft.AspNet.SignalR;
using EntityFramework.Extensions;
using System.Data.Entity.SqlServer;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {


        [RolePermission]
        public ActionResult BatchBuildPackOne()
        {
            List<string> zones = new List<string>();
            // Only zones of the Pick type are listed, sorted by name, and the names are
            // materialized before being copied into the list.
            Db.Zones.Where(z => z.Type == (int)ZoneType.Pick).OrderBy(z => z.Name).Select(z => z.Name).ToList().ForEach(m => zones.Add(m));
            ViewBag.Zones = zones;
            // Nulls are filtered out before Distinct; no OrderBy is applied, so these three lists
            // have no guaranteed order.
            ViewBag.Customers = Db.OrderHeaders.Where(oh => oh.CustomerName != null).Select(oh => oh.CustomerName).Distinct().ToList();
            ViewBag.ShipMethods = Db.OrderHeaders.Where(oh => oh.ShipMethod != null).Select(oh => oh.ShipMethod).Distinct().ToList();
            ViewBag.Countries = Db.OrderHeaders.Where(oh => oh.CustomerCountry != null).Select(oh => oh.CustomerCountry).Distinct().ToList();

            var packOne = Db.CartTypes.FirstOrDefault(c => c.Name == "PackOne");
            List< CartType> carts = new List<CartType>();
            // The placeholder with Id 0 always comes first, so the view still has an "Unassigned"
            // choice when no PackOne cart type exists.
            carts.Add(new CartType { Id = 0, Name = "Unassigned", Description = "Unassigned", Rows = 0, Cols = 0 });
            // The PackOne cart, when present, is copied into a new CartType rather than added directly,
            // so the list holds only the placeholder and this one cart type.
            if (packOne != null)
                carts.Add(new CartType { Id = packOne.Id, Name = packOne.Name, Description = packOne.Description, Rows = packOne.Rows, Cols = packOne.Cols  });
           
            ViewBag.Carts = carts;

            ViewBag.Devices = Db.Devices.OrderBy(d => d.Name).ToList();

            // Include eager-loads each batch's order headers. A batch qualifies only when it is
            // unlocked, has status Available, and every header has ChaosVerify set. A batch with
            // no headers also passes, since All is true on an empty set.
            var batchesForDropDown = Db.Batches.Include(b => b.OrderHeaders)
                .Where(b => !b.BatchLock && b.OrderHeaders.All(o => o.ChaosVerify) && b.Status == (int)BatchStatus.Available).ToList();
            ViewBag.Batches = batchesForDropDown;
            // This expects an AppSettings object stored under "settings" earlier in the request;
            // if it is absent, the cast yields null and the property access throws.
            ViewBag.PageSize = ((AppSettings)this.HttpContext.Items["settings"]).ReportPageSize.ToString();




            // Labels are loaded once and then looked up in memory by field numbers 1–5. A missing
            // label falls back to "Custom Field N", and for duplicates FirstOrDefault keeps the
            // first one found.
            var customFieldLabels = Db.CustomFieldLabels.Where(c => c.FieldType == (int)CustomFieldType.OrderHeader).ToList();
            var cf1Label = customFieldLabels.FirstOrDefault(c => c.Field == 1);
            if (cf1Label == null)
            {
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            }
            else
            {
                ViewBag.CustomFieldLabel1 = cf1Label.DisplayName;
            }

            var cf2Label = customFieldLabels.FirstOrDefault(c => c.Field == 2);
            if (cf2Label == null)
            {
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            }
            else
            {
                ViewBag.CustomFieldLabel2 = cf2Label.DisplayName;
            }

            var cf3Label = customFieldLabels.FirstOrDefault(c => c.Field == 3);
            if (cf3Label == null)
            {
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            }
            else
            {
                ViewBag.CustomFieldLabel3 = cf3Label.DisplayName;
            }

            var cf4Label = customFieldLabels.FirstOrDefault(c => c.Field == 4);
            if (cf4Label == null)
            {
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            }
            else
            {
                ViewBag.CustomFieldLabel4 = cf4Label.DisplayName;
            }

            var cf5Label = customFieldLabels.FirstOrDefault(c => c.Field == 5);
            if (cf5Label == null)
            {
                ViewBag.CustomFieldLabel5 = "Custom Field 5";
            }
            else
            {
                ViewBag.CustomFieldLabel5 = cf5Label.DisplayName;
            }
            // Editing is allowed only when the level is exactly Edit; every other level leaves
            // canEdit false.
            bool canEdit = false;
            var user = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(user, "BATCH", "BATCHBUILDPACKONE") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            return View();
        }
    }
}

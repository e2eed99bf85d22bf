using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.Models.DatabaseModels;
using Microsoft.AspNet.Identity;
using TabletDirector.Models.ViewModels;
using System.Data.Entity;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        // GET: Batch/BatchBuild
        [RolePermission]
        public ActionResult BatchBuild()
        {
            // Each cart type is shown as "Name (open/compartments)": open counts its orders that
            // are neither Complete nor InProcess and have no batch, and compartments counts its
            // cart compartments; a cart "A" with 3 such orders and 12 compartments reads "A
            // (3/12)".
            ViewBag.CartTypes = Db.CartTypes
                .Include(ct => ct.OrderHeaders)
                .Include(ct => ct.CartCompartments)
                .Select(ct => new ViewCartTypeFilter()
                {
                    CartTypeId = ct.Id,
                    Display = ct.Name + " (" 
                        + ct.OrderHeaders
                            .Where(oh => oh.OrderStatus != OrderStatus.Complete
                                    && oh.OrderStatus != OrderStatus.InProcess
                                    && oh.BatchId == null)
                            .Count() 
                        + "/" 
                        + ct.CartCompartments.Count() 
                        + ")"
                }).ToList();

            // Only pick zones are offered, and they are listed by name.
            List<string> zones = new List<string>();
            Db.Zones.Where(z => z.Type == ZoneType.Pick)
                .OrderBy(z => z.Name)
                .Select(z => z.Name)
                .ToList()
                .ForEach(zones.Add);
            ViewBag.Zones = zones;

            ViewBag.PackOneSystem = Settings.PackOneSystem;

            // Customer, ship method and country lists are distinct non-null values taken from all
            // order headers; no sort is applied, so their order is whatever the database returns.
            ViewBag.Customers = Db.OrderHeaders
                .Where(oh => oh.CustomerName != null)
                .Select(oh => oh.CustomerName).Distinct().ToList();

            ViewBag.ShipMethods = Db.OrderHeaders
                .Where(oh => oh.ShipMethod != null)
                .Select(oh => oh.ShipMethod).Distinct().ToList();

            ViewBag.Countries = Db.OrderHeaders
                .Where(oh => oh.CustomerCountry != null)
                .Select(oh => oh.CustomerCountry).Distinct().ToList();

            // Cart types are sorted by name and the one named "PackOne" is left out.
            List<CartType> bag = Db.CartTypes.Where(c => c.Name != "PackOne").OrderBy(cart => cart.Name).ToList();
            // The placeholder with Id 0 is not saved; it only gives the view an unassigned choice.
            bag.Add(new CartType() {Id = 0, Name = "Unassigned", Description = "Unassigned", Rows = 0, Cols = 0});
            // Reversing puts the appended placeholder first and leaves the real carts in
            // descending name order, so B, C becomes B, C, Unassigned and then Unassigned, C, B.
            bag.Reverse();
            ViewBag.Carts = bag;

            ViewBag.Devices = Db.Devices.OrderBy(d => d.Name).ToList();
            // Requires an AppSettings object under "settings" in the request items; if it is
            // absent the cast yields null and reading ReportPageSize throws.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            // Labels are loaded once and searched in memory for fields 1 to 5; if a field has
            // several labels the first one wins, and a field with none gets the text "Custom Field
            // N".
            var customFieldLabels = Db.CustomFieldLabels.Where(c => c.FieldType == CustomFieldType.OrderHeader).ToList();

            var lbl = customFieldLabels.FirstOrDefault(c => c.Field == 1);
            if (lbl == null)
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            else
                ViewBag.CustomFieldLabel1 = lbl.DisplayName;

            lbl = customFieldLabels.FirstOrDefault(c => c.Field == 2);
            if (lbl == null)
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            else
                ViewBag.CustomFieldLabel2 = lbl.DisplayName;

            lbl = customFieldLabels.FirstOrDefault(c => c.Field == 3);
            if (lbl == null)
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            else
                ViewBag.CustomFieldLabel3 = lbl.DisplayName;

            lbl = customFieldLabels.FirstOrDefault(c => c.Field == 4);
            if (lbl == null)
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            else
                ViewBag.CustomFieldLabel4 = lbl.DisplayName;

            lbl = customFieldLabels.FirstOrDefault(c => c.Field == 5);
            if (lbl == null)
                ViewBag.CustomFieldLabel5 = "Custom Field 5";
            else
                ViewBag.CustomFieldLabel5 = lbl.DisplayName;

            bool canEdit = false;
            string currentUser = this.HttpContext.User.Identity.GetUserId();
            // Only the Edit level turns on editing; every other level returned leaves CanEdit
            // false.
            SecurityLevel lvl = SecurityService.GetSecurityLevel(currentUser, "BATCH", "BATCHBUILD");
            if (lvl == SecurityLevel.Edit)
            {
                canEdit = true;
            }

            ViewBag.CanEdit = canEdit;
            return View();
        }
    }
}

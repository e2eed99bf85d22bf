/*
 * Gathers the lookup data for the single-item batch-building page and renders its view. The one
 * action runs read-only queries against Db for cart types, pick zones, order-header filter values,
 * devices and custom field labels, stores each result in ViewBag, and then sets an edit flag from
 * the current user's security level.
 */
namespace TabletDirector.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Web.Mvc;
    using TabletDirector.Models.DatabaseModels;
    using TabletDirector.Models.ViewModels;
    using Filters;
    using Microsoft.AspNet.Identity;
    using Newtonsoft.Json;
    using TabletDirector.Models;
    using TabletDirector.Services;
    using AutoMapper;
    using System.Data.Entity.Infrastructure;

    public partial class BatchController : Controller
    {
        /// <summary>
        /// Viewing needs only View level. Whether the user may edit is checked separately below.
        /// </summary>
        [RolePermission("BATCH", "BATCHBUILDSINGLEITEM", SecurityLevel.View)]
        public ActionResult BatchBuildSingleItem()
        {
            // Display shows, per cart type, how many of its orders are neither Complete nor
            // InProcess and have no batch, over its compartment count. For example, 3 such orders
            // and 12 compartments give "Name (3/12)".
            var carts = Db.CartTypes.Include(ct => ct.OrderHeaders).Include(ct => ct.CartCompartments).Select(ct => new ViewCartTypeFilter
            {
                CartTypeId = ct.Id,
                Display = ct.Name + " (" + ct.OrderHeaders
                                                .Count(oh => oh.OrderStatus != OrderStatus.Complete
                                                    && oh.OrderStatus != OrderStatus.InProcess
                                                    && oh.BatchId == null) + "/" + ct.CartCompartments.Count + ")"
            }).ToList();

            ViewBag.CartTypes = carts;

            var zones = new List<string>();
            // Only zones of type Pick are listed, sorted by name.
            Db.Zones.Where(z => z.Type == ZoneType.Pick).OrderBy(z => z.Name).Select(z => z.Name).ToList().ForEach(zones.Add);
            ViewBag.Zones = zones;

            // This list and the two after it hold distinct non-null values taken from every order
            // header. They are not sorted.
            ViewBag.Customers = Db.OrderHeaders
                .Where(oh => oh.CustomerName != null)
                .Select(oh => oh.CustomerName)
                .Distinct()
                .ToList();

            ViewBag.ShipMethods = Db.OrderHeaders
                .Where(oh => oh.ShipMethod != null)
                .Select(oh => oh.ShipMethod)
                .Distinct()
                .ToList();

            ViewBag.Countries = Db.OrderHeaders
                .Where(oh => oh.CustomerCountry != null)
                .Select(oh => oh.CustomerCountry)
                .Distinct()
                .ToList();

            // Carts are sorted by name ascending, and a placeholder with Id 0 is appended. The
            // Reverse call then moves the placeholder to the front and leaves the real carts in
            // descending order. For example, A, B plus Unassigned becomes Unassigned, B, A.
            var carts2 = Db.CartTypes.OrderBy(cart => cart.Name).ToList();

            carts2.Add(new CartType()
            {
                Id = 0,
                Name = "Unassigned",
                Description = "Unassigned",
                Rows = 0,
                Cols = 0
            });


            carts2.Reverse();
            ViewBag.Carts = carts2;

            ViewBag.Devices = Db.Devices.OrderBy(d => d.Name).ToList();

            // This fails if the "settings" item is missing from HttpContext.Items or is not
            // AppSettings.
            ViewBag.PageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize.ToString();

            // The labels are loaded once. Each of the five slots below uses the first label with
            // that Field number, or falls back to "Custom Field n" when none exists.
            var customFieldLabel = Db.CustomFieldLabels
                .Where(c => c.FieldType == CustomFieldType.OrderHeader)
                .ToList();

            var customField = customFieldLabel.FirstOrDefault(c => c.Field == 1);
            if (customField == null)
                ViewBag.CustomFieldLabel1 = "Custom Field 1";
            else
                ViewBag.CustomFieldLabel1 = customField.DisplayName;

            customField = customFieldLabel.FirstOrDefault(c => c.Field == 2);
            if (customField == null)
                ViewBag.CustomFieldLabel2 = "Custom Field 2";
            else
                ViewBag.CustomFieldLabel2 = customField.DisplayName;

            customField = customFieldLabel.FirstOrDefault(c => c.Field == 3);
            if (customField == null)
                ViewBag.CustomFieldLabel3 = "Custom Field 3";
            else
                ViewBag.CustomFieldLabel3 = customField.DisplayName;

            customField = customFieldLabel.FirstOrDefault(c => c.Field == 4);
            if (customField == null)
                ViewBag.CustomFieldLabel4 = "Custom Field 4";
            else
                ViewBag.CustomFieldLabel4 = customField.DisplayName;

            customField = customFieldLabel.FirstOrDefault(c => c.Field == 5);
            if (customField == null)
                ViewBag.CustomFieldLabel5 = "Custom Field 5";
            else
                ViewBag.CustomFieldLabel5 = customField.DisplayName;

            var canEdit = false;
            var userId = HttpContext.User.Identity.GetUserId();
            // Only a level of exactly Edit turns the flag on. Any other level leaves it false.
            if (SecurityService.GetSecurityLevel(userId, "BATCH", "BATCHBUILDSINGLEITEM") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            return View();
        }
    }
}

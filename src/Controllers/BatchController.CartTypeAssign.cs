/*
 * Fills the ViewBag with the view's filter choices: pick-zone names in name order, plus the
 * distinct non-null customer names, ship methods and countries found in order headers.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Web.SessionState;
using TabletDirector.Filters;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers
{
   public partial class BatchController : Controller
   {
      [RolePermission]
      public ViewResult CartTypeAssign()
      {
         var availableZoneNames = new List<string>();
         // Sorting happens in the query, and ForEach copies the names into the list in that order.
         Db.Zones.Where(z => z.Type == ZoneType.Pick)
            .OrderBy(z => z.Name)
            .Select(z => z.Name)
            .ToList()
            .ForEach(availableZoneNames.Add);

         ViewBag.Zones = availableZoneNames;
         // These Distinct queries have no OrderBy, so their values come back in no fixed order.
         ViewBag.Customers = Db.OrderHeaders.Where(oh => oh.CustomerName != null).Select(oh => oh.CustomerName).Distinct().ToList();
         ViewBag.ShipMethods = Db.OrderHeaders.Where(oh => oh.ShipMethod != null).Select(oh => oh.ShipMethod).Distinct().ToList();
         ViewBag.Countries = Db.OrderHeaders.Where(oh => oh.CustomerCountry != null).Select(oh => oh.CustomerCountry).Distinct().ToList();

         return View();
      }
   }
}

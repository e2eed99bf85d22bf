/*
 * Builds the list of open orders that still need a cart type and returns it as the
 * _CartTypeAssignList partial view. Qualifying order headers are projected into ViewCartTypeAssign
 * rows, and each supplied filter narrows that query. The rows are then sorted and cut to one page.
 * The view also receives every cart type as a choice and a flag saying whether the current user
 * may edit.
 */
using MvcPaging;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using TabletDirector.Services;
using System.Web.Mvc;
using System.Linq.Dynamic.Core;
using Microsoft.AspNet.Identity;
using Quartz;
using Quartz.Impl;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        /// <summary>
        /// Each list filter has two modes: if it contains the literal "NULL", only rows whose
        /// column is null are kept and its other values are ignored; otherwise rows must match one
        /// of the given values.
        /// </summary>
        public ActionResult CartTypeAssignListByFilter(int page = 1, string sidx = "OrderNumber", string sord = "ASC", string orderNumber = null, List<string> customer = null, List<string> country = null, List<string> shipMethod = null, List<string> zone = null,
            decimal? minLines = null, decimal? maxLines = null, decimal? minCube = null, decimal? maxCube = null)
        {
            var filters = new
            {
                orderNumber = orderNumber,
                customer = customer,
                country = country,
                shipMethod = shipMethod,
                zone = zone,
                minLines = minLines,
                maxLines = maxLines,
                minCube = minCube,
                maxCube = maxCube
            };

            // Expects an AppSettings object stored under "settings" in the request items, which
            // supplies the rows per page.
            var pageSize = ((AppSettings)HttpContext.Items["settings"]).ReportPageSize;
            // Matches sidx against the row's public properties ignoring case, so "totalcube"
            // becomes "TotalCube". A null or unknown name falls back to OrderNumber, so only real
            // property names reach the dynamic sort string.
            var sortProperty = typeof(ViewCartTypeAssign).GetProperty(sidx ?? string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            var sortColumn = sortProperty != null ? sortProperty.Name : "OrderNumber";
            // Only "DESC" or "DESCENDING", in any case, sort descending; null or any other text
            // sorts ascending.
            var sortDirection =
                string.Equals(sord, "DESC", StringComparison.OrdinalIgnoreCase) || string.Equals(sord, "DESCENDING", StringComparison.OrdinalIgnoreCase)
                    ? "DESC"
                    : "ASC";
            var orderSort = $"{sortColumn} {sortDirection}";
            // Candidates are orders that are not complete, not in process, not single-pick-only,
            // and have no cart type yet.
            var orderHeaders = 
                Db
                    .OrderHeaders
                    .Include(oh => oh.Zone)
                    .Include(oh => oh.OrderDetails)
                    .Where(oh => 
                        oh.OrderStatus != OrderStatus.Complete &&
                        oh.OrderStatus != OrderStatus.InProcess &&
                        oh.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                        oh.CartTypeId == null
                    );

            // Orders with no details get 0 for cube and quantity instead of a sum over an empty
            // set. For example, details of 3 × 0.5 and 2 × 1.0 give a TotalCube of 3.5.
            IQueryable<ViewCartTypeAssign> vList =
                orderHeaders
                .Select(oh =>
                    new ViewCartTypeAssign
                    {
                        OrderHeaderId = oh.Id,
                        OrderNumber = oh.OrderNumber,
                        Sequence = oh.Sequence,
                        Customer = oh.CustomerName,
                        Country = oh.CustomerCountry,
                        LineCount = oh.OrderDetails.Count(),
                        ShipMethod = oh.ShipMethod,
                        TotalCube =
                            oh.OrderDetails.Count > 0
                                ? oh.OrderDetails.Sum(od => od.Quantity * od.ItemMaster.ItemCube)
                                : 0.0m,
                        TotalQuantity =
                            oh.OrderDetails.Count > 0
                                ? oh.OrderDetails.Sum(od => od.Quantity)
                                : 0,
                        Zone = 
                            oh.ZoneId != null
                                ? oh.Zone.Name
                                : null,
                        CreateDateTime = oh.CreateDateTime,
                    }
                );

            var x = vList.ToList();
            if (filters.orderNumber != null) vList = vList.Where(v => v.OrderNumber.Contains(filters.orderNumber));
            if (filters.customer != null) vList = filters.customer.Contains("NULL") ? vList.Where(oh => oh.Customer == null) : vList.Where(v => filters.customer.Contains(v.Customer));
            if (filters.country != null) vList = filters.country.Contains("NULL") ? vList.Where(v => v.Country == null) : vList.Where(v => filters.country.Contains(v.Country));
            if (filters.shipMethod != null) vList = filters.shipMethod.Contains("NULL") ? vList.Where(v => v.ShipMethod == null) : vList.Where(v => filters.shipMethod.Contains(v.ShipMethod));
            if (filters.zone != null)
            {
                if (filters.zone.Contains("NULL")) vList = vList.Where(o => o.Zone == null);
                else vList = vList.Where(o => filters.zone.Contains(o.Zone));
            }
            // LineCount is cast to a nullable decimal so it compares with the decimal bound; a
            // minLines of 2.5 keeps orders with 3 or more lines.
            if (filters.minLines.HasValue) vList = vList.Where(v => (decimal?)(int)(v.LineCount) >= filters.minLines);
            if (filters.maxLines.HasValue) vList = vList.Where(v => (decimal?)(int)(v.LineCount) <= filters.maxLines);
            if (filters.minCube.HasValue) vList = vList.Where(v => v.TotalCube >= filters.minCube);
            if (filters.maxCube.HasValue) vList = vList.Where(v => v.TotalCube <= filters.maxCube);

            // Sorts with a Dynamic LINQ string such as "TotalCube DESC".
            vList = vList.OrderBy(orderSort);
            // Converts the one-based page number to the zero-based index that ToPagedList takes,
            // so page 1 is index 0.
            var model = vList.ToPagedList((page - 1), pageSize);

            var userId = HttpContext.User.Identity.GetUserId();

            // Sorts the cart types by name for the view's choices.
            ViewBag.CartTypes = Db.CartTypes.OrderBy(ct => ct.Name).ToList();


            var canEdit = false;
            // Editing is allowed only at exactly the Edit level for BATCH/CARTTYPEASSIGN; every
            // other level leaves the list read-only.
            if (SecurityService.GetSecurityLevel(userId, "BATCH", "CARTTYPEASSIGN") == SecurityLevel.Edit)
                canEdit = true;
            ViewBag.CanEdit = canEdit;

            return PartialView("_CartTypeAssignList", model);
        }


    }
}

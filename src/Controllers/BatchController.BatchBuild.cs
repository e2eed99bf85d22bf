/*
 * Builds a query of orders that can be put into batches for one cart type, and turns each order
 * into a ViewBatchBuild row with its line count, total quantity and total cube. A fixed base
 * filter comes first. Each filter argument that is not null then adds a Where clause. Finally the
 * rows are sorted by a column name and direction given as strings, using System.Linq.Dynamic.Core.
 * The query is returned without running, so the caller decides when it hits the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.ViewModels;
using TabletDirector.Models.DatabaseModels;
using System.Data.Entity;
using System.Dynamic;
using System.Linq.Dynamic.Core;
using System.Net.Http.Formatting;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        /// <summary>
        /// // METHOD USED BY BATCH BUILD SCREEN
        /// </summary>
        IQueryable<ViewBatchBuild> GetBatchBuildOrders(string sidx = "Sequence", string sord = "ASC", int? cartType = null, string orderNumber = null, List<string> zone = null, List<string> customer = null, List<string> shipMethod = null, List<string> country = null, decimal? minLines = null, decimal? maxLines = null, decimal? minCube = null, decimal? maxCube = null)
        {
            // Keeps only orders that are not Complete, not InProcess, not SinglePickOnly, have no
            // cart compartment yet, and whose CartTypeId equals cartType. When an order has no
            // details, its TotalQuantity and TotalCube fall back to 0.
            var orders = Db.OrderHeaders
                .Include(oh => oh.CartType)
                .Include(oh => oh.Zone)
                .Include(oh => oh.OrderDetails)
                .Where(oh => oh.OrderStatus != OrderStatus.Complete && oh.OrderStatus != OrderStatus.InProcess && oh.OrderPickMethod != OrderPickMethod.SinglePickOnly && oh.CartCompartmentId == null && oh.CartTypeId == cartType)
                    .Select(oh => new ViewBatchBuild
                    {
                        OrderHeaderId = oh.Id,
                        OrderNumber = oh.OrderNumber,
                        Sequence = oh.Sequence,
                        CartTypeId = oh.CartTypeId ?? 0,
                        CartTypeName = oh.CartType.Name,
                        CustomerName = oh.CustomerName,
                        Country = oh.CustomerCountry,
                        ShipMethod = oh.ShipMethod,
                        VendorName = oh.Vendor != null ? oh.Vendor.VendorName : null,
                        LineCount = oh.OrderDetails.Count(),
                        TotalQuantity = oh.OrderDetails.Any() ? oh.OrderDetails.Sum(od => od.Quantity) : 0,
                        TotalCube = oh.OrderDetails.Count > 0 ? oh.OrderDetails.Sum(od => od.Quantity * od.ItemMaster.ItemCube) : 0,
                        StopNumber = oh.StopNumber,
                        Status = oh.OrderStatus,
                        Zone = oh.ZoneId != null ? oh.Zone.Name : null,
                        CreateDateTime = oh.CreateDateTime

                    });                       

            if (orderNumber != null)
            {
                // This is a substring match, so "123" also matches order "A1234".
                orders = orders.Where(v => v.OrderNumber.Contains(orderNumber));
            }

            if (customer != null)
            {
                // If the list contains "NULL", only orders with no customer name are kept, and any
                // other values in the list are ignored. The country, ship method and zone filters
                // below follow the same rule.
                orders = customer.Contains("NULL") ? orders.Where(v => v.CustomerName == null) : orders.Where(v => customer.Contains(v.CustomerName));
            }

            if (country != null)
            {
                orders = country.Contains("NULL") ? orders.Where(v => v.Country == null) : orders.Where(v => country.Contains(v.Country));
            }

            if (shipMethod != null)
            {
                orders = shipMethod.Contains("NULL") ? orders.Where(v => v.ShipMethod == null) : orders.Where(v => shipMethod.Contains(v.ShipMethod));
            }

            if (zone != null)
            {
                orders = zone.Contains("NULL") ? orders.Where(o => o.Zone == null) : orders.Where(v => zone.Contains(v.Zone));
            }

            if (minLines != null)
            {
                // Both line bounds are inclusive: minLines 3 with maxLines 5 keeps orders with 3,
                // 4 or 5 lines.
                orders = orders.Where(v => v.LineCount >= (decimal?)minLines);
            }

            if (maxLines != null)
            {
                orders = orders.Where(v => v.LineCount <= (decimal?)maxLines);
            }

            if (minCube != null)
            {
                // Cube is the sum of Quantity times ItemCube over the details; for example,
                // details of 2×1.5 and 1×4 give 7.
                orders = orders.Where(v => v.TotalCube >= (decimal?)minCube);
            }

            if (maxCube != null)
            {
                orders = orders.Where(v => v.TotalCube <= (decimal?)maxCube);
            }

            // sidx and sord are joined into a dynamic ordering string such as "Sequence ASC", so
            // sidx must name a ViewBatchBuild property for the string to parse.
            orders = orders.OrderBy(sidx + " " + sord);
            return orders;
        }
    }
}

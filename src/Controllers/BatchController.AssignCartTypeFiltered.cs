/*
 * Assigns one cart type to every open, unassigned order that matches the optional filters, then
 * redirects with a count. A deferred query selects eligible orders and projects them into
 * ViewCartTypeAssign rows. Each supplied filter narrows that query. The matching ids are then read
 * into memory and used for a bulk update of CartTypeId.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ViewModels;
using AutoMapper;
using TabletDirector.Helpers;
using DataAnnotationsExtensions;
using EntityFramework.Extensions;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {

        #region Cart Type Assign

        public ActionResult AssignCartTypeFiltered(int cartTypeId, string orderNumber = null, List<string> customer = null,
            List<string> country = null, List<string> shipMethod = null, List<string> zone = null,
            decimal? minLines = null, decimal? maxLines = null, decimal? minCube = null, decimal? maxCube = null)
        {
            // The cart type's Id is written to the orders, and its Name appears in the redirect
            // message.
            var ct = Db.CartTypes.Find(cartTypeId);


            var headers = Db.OrderHeaders.Include(o => o.Zone)
                       .Include(o => o.OrderDetails);

            // Orders qualify only when they are neither Complete nor InProcess, are not
            // SinglePickOnly, and have no cart type yet.
            var viewList = from o in headers
                           where o.OrderStatus != OrderStatus.Complete &&
                           o.OrderStatus != OrderStatus.InProcess &&
                           o.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                           o.CartTypeId == null
                           select new ViewCartTypeAssign
                           {
                               OrderHeaderId = o.Id,
                               OrderNumber = o.OrderNumber,
                               Sequence = o.Sequence,
                               Customer = o.CustomerName,
                               Country = o.CustomerCountry,
                               ShipMethod = o.ShipMethod,
                               LineCount = o.OrderDetails.Count(),
                               TotalCube = o.OrderDetails.Count() > 0 ? o.OrderDetails.Sum(od => (od.Quantity * od.ItemMaster.ItemCube)) : 0.0m,
                               TotalQuantity = o.OrderDetails.Sum(od => od.Quantity),
                               Zone = (o.ZoneId != null ? o.Zone.Name : ((o.OrderDetails.Count() == 0) ? "(No Lines)" :
                                        (o.OrderDetails.All(od => od.PickLocationId != null)) ? "(Multiple)" : "(Not Allocated)")),
                               CreateDateTime = o.CreateDateTime
                           };


            if (orderNumber != null)
            {
                viewList = viewList.Where(v => v.OrderNumber.Contains(orderNumber));
            }

            if (customer != null)
            {
                // A "NULL" entry matches only null customers and ignores the other entries, so
                // ["NULL","A"] returns just the null-customer orders.
                viewList = (customer.Contains("NULL")) ? viewList.Where(oh => oh.Customer == null) : viewList.Where(v => customer.Contains(v.Customer));
            }

            if (country != null)
            {
                viewList = (country.Contains("NULL")) ? viewList.Where(v => v.Country == null) : viewList.Where(v => country.Contains(v.Country));
            }

            if (shipMethod != null)
            {
                viewList = (shipMethod.Contains("NULL")) ? viewList.Where(v => v.ShipMethod == null) : viewList.Where(v => shipMethod.Contains(v.ShipMethod));
            }

            if (zone != null)
            {
                // For zones, "NULL" selects orders carrying any of the three placeholder labels
                // built in the projection.
                viewList = (zone.Contains("NULL")) ? viewList.Where(o => o.Zone == "(No Lines)" || o.Zone == "(Multiple)" || o.Zone == "(Not Allocated)") : viewList.Where(v => zone.Contains(v.Zone));
            }

            if (minLines != null)
            {
                // LineCount is converted to decimal so it can be compared with the nullable
                // decimal bound; bounds are inclusive, so minLines 2 with maxLines 5 keeps orders
                // with 2 to 5 lines.
                viewList = viewList.Where(v => (decimal?)(decimal)v.LineCount >= minLines);
            }
            if (maxLines != null)
            {
                viewList = viewList.Where(v => (decimal?)(decimal)v.LineCount <= maxLines);
            }

            if (minCube != null)
            {
                viewList = viewList.Where(v => v.TotalCube >= minCube);
            }
            if (maxCube != null)
            {
                viewList = viewList.Where(v => v.TotalCube <= maxCube);
            }

            // The ids are fixed here, so the update and the reported count cover the same orders.
            var idlist = viewList.Select(v => v.OrderHeaderId).ToList();

            Db.OrderHeaders.Where(oh => idlist.Contains(oh.Id)).Update(oh => new OrderHeader { CartTypeId = ct.Id });

            Db.SaveChanges();

            return RedirectToAction("CartTypeAssign", new { message = "Assigned " + idlist.Count() + " orders to Cart Type: " + ct.Name });

        }
        #endregion
    }
}

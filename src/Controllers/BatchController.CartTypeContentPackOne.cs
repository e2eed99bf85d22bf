/*
 * Serves the cart-type tab's data grid and a batch case-conversion action. CartTypeContentPackOne
 * resolves a fallback "unknown" location, then loads open single-item orders, either with no cart
 * type or with a named one. It turns each order into a CartTypeGrid row and returns the rows as
 * JSON. GetPutawayZone fills one column of each row from the order's lines and that fallback
 * location. BatchCaseConvert converts every order in a batch and redirects to the batch edit page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
		#region DataGrid calls for Cart Type Tab

		public ActionResult CartTypeContentPackOne(String cart, Boolean oneDetail = false)
        {
            // The location is found by display name first, with the id from AllocationService as a
            // fallback; the result is passed to GetAllocationZone and GetPutawayZone for every
            // row.
            var dummyLocation = Db.Locations.FirstOrDefault(l => l.DisplayName == "UNKNOWN");
			if (dummyLocation == null)
			{
				var dummyLocationId = AllocationService.GetDummyLocationId();
				dummyLocation = Db.Locations.FirstOrDefault(l => l.Id == dummyLocationId);
			}
            List<OrderHeader> cartItems = new List<OrderHeader>();

            // "Unassigned" is a sentinel that selects orders whose CartTypeId is null. Any other
            // value must exactly match a cart type name, because First throws when nothing
            // matches.
            if (cart == "Unassigned")
            {
                // Orders must not be Complete, InProcess or SinglePickOnly, must not sit in a
                // compartment, and must have exactly one distinct ItemMasterId. So three lines of
                // one item qualify, two different items do not, and orders with no lines never
                // match.
                cartItems = Db.OrderHeaders.Include(o => o.CartType).Include(o => o.Zone).Include(o => o.OrderDetails)
                    .Where(orderHeader => orderHeader.OrderStatus != OrderStatus.Complete 
                        && orderHeader.OrderStatus != OrderStatus.InProcess
                        && orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly
                        && orderHeader.OrderDetails.Select(d => d.ItemMasterId).Distinct().Count() == 1
                        && orderHeader.CartCompartmentId == null && orderHeader.CartTypeId == null).ToList();
            }
            else
            {
                var cartId = Db.CartTypes.First(c => c.Name == cart).Id;

                cartItems = Db.OrderHeaders.Include(o => o.CartType).Include(o => o.Zone).Include(o => o.OrderDetails)
                    .Where(orderHeader => orderHeader.OrderStatus != OrderStatus.Complete
                        && orderHeader.OrderStatus != OrderStatus.InProcess
                        && orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly
                        && orderHeader.OrderDetails.Select(d => d.ItemMasterId).Distinct().Count() == 1
                        && orderHeader.CartCompartmentId == null && orderHeader.CartTypeId == cartId).ToList();
            }

            // The projection runs in memory after ToList, which lets the helper methods be called
            // per row. TotalCube is the sum of quantity times item cube: lines of 4 × 0.5 and 2 ×
            // 1.25 give 4.5. Value carries the order id, and Selected starts false.
            var cartTypeGrid = cartItems.Select(orderHeader => new CartTypeGrid
            {
                CartTypeName = orderHeader.CartType != null ? orderHeader.CartType.Name : "",
                OrderNumber = orderHeader.OrderNumber,
                OrderStatus = orderHeader.OrderStatus.ToString(),
                CreateDateTime = orderHeader.CreateDateTime,
                Sequence = orderHeader.Sequence,
                Zone = orderHeader.ZoneId != null ? orderHeader.Zone.Name : "",
                Area = orderHeader.Area != null ? orderHeader.Area.Name : "",
                AllocatedZone = GetAllocationZone(orderHeader, dummyLocation),
                CustomerName = orderHeader.CustomerName,
                CustomerCountry = orderHeader.CustomerCountry,
                ShipMethod = orderHeader.ShipMethod,
                VendorName = orderHeader.Vendor != null ? orderHeader.Vendor.VendorName : null,
                StopNumber = orderHeader.StopNumber,
                LineCount = orderHeader.OrderDetails.Count(),
                TotalQuantity = orderHeader.OrderDetails.Any() ? orderHeader.OrderDetails.Sum(od => od.Quantity) : 0,
                TotalCube = orderHeader.OrderDetails.Count > 0
                            ? orderHeader.OrderDetails.Sum(od => od.Quantity*od.ItemMaster.ItemCube)
                            : 0.0m,
                Value = orderHeader.Id,
                Selected = false,
                OrderItem = GetItem(orderHeader),
                OrderItemDescription = GetItemDescription(orderHeader),
                ECommerceShop = orderHeader.ECommerceShop,
                OrderHeaderNotes = orderHeader.Notes,
                CustomField1 = orderHeader.CustomField1,
                CustomField2 = orderHeader.CustomField2,
                CustomField3 = orderHeader.CustomField3,
                CustomField4 = orderHeader.CustomField4,
                CustomField5 = orderHeader.CustomField5,
                PutawayZone = GetPutawayZone(orderHeader, dummyLocation)
            }).ToList();
            // The rows are serialized with Json.NET and returned as raw content typed
            // application/json.
            return Content(JsonConvert.SerializeObject(cartTypeGrid), "application/json");
        }
		#endregion



		#region Click Event - action methods

		/// <summary>
		/// Each order in the batch is converted through OrderController, one at a time, before
		/// redirecting back to Edit for the same batch id.
		/// </summary>
		public ActionResult BatchCaseConvert(int id)
		{
			var batch = Db.Batches.Find(id);
			foreach (var orderHeader in batch.OrderHeaders)
			{
				OrderController.ConvertOrderToCasesFromEaches(orderHeader.Id);
			}
			return RedirectToAction("Edit", new { id = id });
		}

		#endregion

		#region Data Model
		/// <summary>
		/// The label is chosen in a fixed order. No lines gives "(No Lines)". When every line has a
		/// pick location, the result is "" for Complete orders, then the unknown checks, then the
		/// shared zone or "(Multiple)". When only some lines have one, the result is
		/// "Undetermined". When none do, it is "Not Allocated".
		/// </summary>
		private string GetPutawayZone(OrderHeader oh, Location unknown)
        {
            if (oh.OrderDetails.Count == 0)
                return "(No Lines)";

            if (oh.OrderDetails.All(od => od.PickLocationId != null))
            {
                if (oh.OrderStatus == OrderStatus.Complete)
                    return "";

                // Only lines still Available or InProcess count here, so an order whose open lines all
                // sit on the unknown location reads "All Unknown" even if finished lines were
                // picked elsewhere; with no open lines at all, All is true and this also returns
                // "All Unknown".
                if (oh.OrderDetails.Where(od => od.Status == OrderDetailStatus.Available || od.Status == OrderDetailStatus.InProcess).All(od => od.PickLocationId == unknown.Id && od.PickLocationId != null))
                    return "All Unknown";

                // Unlike the check above, this looks at every line regardless of status, so one
                // line on the unknown location makes the whole order "Unknown".
                if (oh.OrderDetails.Any(od => od.PickLocationId == unknown.Id && od.PickLocationId != null))
                    return "Unknown";

                // The first line's location is the reference. Zones 5 and 5 return zone 5's name;
                // zones 5 and 7 fall through to "(Multiple)". Lines that all have a null zone id
                // match and give "(No Zone)".
                var ploc = oh.OrderDetails.FirstOrDefault().PickLocation;
                if (ploc != null && oh.OrderDetails.All(od => od.PickLocation.PutawayZoneId == ploc.PutawayZoneId))
                {
                    if (oh.OrderDetails.FirstOrDefault().PickLocation.PutawayZone != null)
                        return oh.OrderDetails.FirstOrDefault().PickLocation.PutawayZone.Name;
                    return "(No Zone)";
                }
                if (ploc != null)
                    return "(Multiple)";
                return "";
            }
            // Reached only when at least one line has a null PickLocationId.
            if (oh.OrderDetails.Any(od => od.PickLocation != null))
            {
                return "Undetermined";
            }
            return "Not Allocated";
        }
        #endregion
    }
}

/*
 * Answers a shipping device's verify request by treating the scan first as a cart label and
 * otherwise as an order number. Either way it returns complete orders that still have Unverified
 * or Incorrect lines, as SmVerifyOrder items sorted by compartment sequence. It may bind the
 * device's location to an order whose CartLabel lists several carts. Every failure, including an
 * exception, comes back as a JsonResponse error with GET allowed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;
namespace TabletDirector.Controllers
{
   public partial class WebServiceController : Controller
   {
      public ActionResult GetVerifyOrders(string deviceKey, string macAddr, string scan)
      {
         try
         {
            using (var db = new DataContext(site.ConnectionString))
            {
               // The device check runs before the scan is validated, so an unknown device is
               // reported even when the scan is blank.
               var validDevice = VerifyDevice(deviceKey, macAddr);
               {
                  if (validDevice.HasError)
                     return Json(JsonResponse.Error(validDevice.ErrorMessage), JsonRequestBehavior.AllowGet);
               }

               var device = validDevice.Data;
               // Only devices at a Ship location continue, and device.Location.Id is used below to
               // load that location from this context.
               if (device.Location == null || device.Location.LocType != LocationType.Ship)
                  return Json(JsonResponse.Error("Device is not assigned to a Shipping Location"), JsonRequestBehavior.AllowGet);

               if (string.IsNullOrWhiteSpace(scan))
                  return Json(JsonResponse.Error("scan was not entered"), JsonRequestBehavior.AllowGet);

               // The Include calls load details, order headers and batches with the cart, so the
               // batch checks below work on data already in memory.
               var cart = db.Carts.Include(c => c.CurrentCartOrderDetails)
                  .Include("CurrentCartOrderDetails.OrderHeader")
                  .Include("CurrentCartOrderDetails.OrderHeader.Batch")
                  .FirstOrDefault(c => c.Label == scan);
               if (cart != null)
               {
                  //scanned a cart label
                  if (!(cart.CurrentCartOrderDetails.Any()))
                     return Json(JsonResponse.Error("Cart is empty"), JsonRequestBehavior.AllowGet);

                  // The list is known to be non-empty here, so when no detail has a batch the else
                  // branch is skipped, and otherwise every batched order must have a Closed batch.
                  if (cart.CurrentCartOrderDetails.All(od => od.OrderHeader.Batch == null))
                  {
                     //no orders are linked to a batch
                     //check to make sure ship location is not already assigned to another cart/order
                     var currentOrder = cart.CurrentCartOrderDetails.Last().OrderHeader;
                     var loc = db.Locations.Find(device.Location.Id);
                     if (loc.OrderHeader != null && loc.OrderHeader.Id != currentOrder.Id)
                        return Json(
                           JsonResponse.Error("Shipping Location: " + loc.Name + " is already assigned to Order: " +
                                              loc.OrderHeader.OrderNumber), JsonRequestBehavior.AllowGet);
                  }
                  else if (cart.CurrentCartOrderDetails.Any(od => od.OrderHeader.Batch != null))
                  {
                     //at least one of the order linked to a batch
                     //make sure that batch is closed
                     if (cart.CurrentCartOrderDetails.Any(od => od.OrderHeader.Batch != null && od.OrderHeader.Batch.Status != BatchStatus.Closed))
                        return Json(JsonResponse.Error("All orders on a batch must be picked complete before verifing."), JsonRequestBehavior.AllowGet);
                  }

                  // Orders are re-queried rather than taken from the cart. An order qualifies when
                  // it is Complete, has at least one Unverified or Incorrect detail, and has at
                  // least one detail currently on this cart, so an order split across carts still
                  // appears once.
                  var orders = db.OrderHeaders.Where(oh => oh.OrderStatus == OrderStatus.Complete &&
                                                       oh.OrderDetails.Any(od => od.VerifyStatus == OrderDetailVerifyStatus.Unverified || od.VerifyStatus == OrderDetailVerifyStatus.Incorrect) &&
                        oh.OrderDetails.Any(od => od.CurrentCartId != null && od.CurrentCart.Label == scan)).Distinct().ToList();

                  var result = new List<SmVerifyOrder>();
                  foreach (var order in orders)
                  {
                     // Only non-verified details are counted. Example: detail A Unverified with
                     // picks of 2 and 3, and detail B Verified with a pick of 4, gives TotalLines
                     // 1 and TotalQuantity 5.
                     var ods = order.OrderDetails.Where(d => d.VerifyStatus != OrderDetailVerifyStatus.Verified).ToList().Distinct().ToList();
                     var so = new SmVerifyOrder
                     {
                        OrderHeaderId = order.Id,
                        OrderNumber = order.OrderNumber,
                        CompartmentSequence = order.CartCompartment != null ? order.CartCompartment.Sequence : 0,
                        CartLabel = JoinCarts(order),
                        CompartmentName = order.CartCompartmentId != null ? order.CartCompartment.CompartmentName : null,
                        TotalLines = ods.Count(),
                        TotalQuantity = ods.Where(od => od.VerifyStatus != OrderDetailVerifyStatus.Verified).Sum(od => od.OrderDetailPicks.Sum(odp => odp.Quantity)),
                        ShipMethod = order.ShipMethod,
                        Country = order.CustomerCountry,
                     };
                     result.Add(so);
                  }

                  // Binding happens only when the cart yields exactly one order. Its CartLabel
                  // must split on commas into more than one part, for example "C1,C2" gives 2, and
                  // the location must hold no order yet.
                  if (result.Count == 1)
                  {
                     var firstOrder = result.First();
                     if (firstOrder.CartLabel.Split(',').Length > 1)
                     {
                        var loc = db.Locations.Find(device.Location.Id);
                        if (loc.OrderHeader == null)
                        {
                           //update location to be on the order
                           loc.OrderHeaderId = firstOrder.OrderHeaderId;
                           db.SaveChanges();
                        }
                     }
                  }

                  // This check comes after the binding step, which cannot run on an empty result,
                  // so nothing is saved before this error.
                  if (!result.Any())
                     return Json(JsonResponse.Error("No orders found on cart: " + cart.Label), JsonRequestBehavior.AllowGet);

                  result = result.OrderBy(o => o.CompartmentSequence).ToList();
                  return Json(result, JsonRequestBehavior.AllowGet);
               }

               // When the scan matches no cart label, it must equal an order number exactly.
               // Unlike the cart path, TotalLines and TotalQuantity here include verified details:
               // for the A/B example above they give 2 and 9.
               var orderNumbers = db.OrderHeaders.Where(oh => oh.OrderStatus == OrderStatus.Complete &&
                                                              oh.OrderDetails.Any(od => od.VerifyStatus == OrderDetailVerifyStatus.Unverified || od.VerifyStatus == OrderDetailVerifyStatus.Incorrect) &&
                   oh.OrderNumber == scan).ToList().Select(oh => new SmVerifyOrder
                   {
                      OrderHeaderId = oh.Id,
                      OrderNumber = oh.OrderNumber,
                      CartLabel = JoinCarts(oh),
                      CompartmentSequence = oh.CartCompartment != null ? oh.CartCompartment.Sequence : 0,
                      CompartmentName = oh.CartCompartmentId != null ? oh.CartCompartment.CompartmentName : null,
                      TotalLines = oh.OrderDetails.Count(),
                      TotalQuantity = oh.OrderDetails.Sum(od => od.OrderDetailPicks.Sum(odp => odp.Quantity)),
                      ShipMethod = oh.ShipMethod,
                      Country = oh.CustomerCountry,
                   }).ToList();

               if (!orderNumbers.Any())
                  return Json(JsonResponse.Error("No orders found."), JsonRequestBehavior.AllowGet);

               // Only the first match is checked against the location and possibly bound, even
               // when several orders share the number.
               var orderNumber = orderNumbers.First();
               var loc1 = db.Locations.Find(device.Location.Id);
               if (loc1.OrderHeader != null && loc1.OrderHeader.Id != orderNumber.OrderHeaderId)
                  return Json(JsonResponse.Error("Shipping Location: " + loc1.Name + " is already assigned to Order: " + loc1.OrderHeader.OrderNumber), JsonRequestBehavior.AllowGet);

               if (orderNumber.CartLabel.Split(',').Length > 1)
               {
                  // Find returns the entity this context already tracks, the same one as loc1, so
                  // the earlier conflict check and this update see one object.
                  var loc = db.Locations.Find(device.Location.Id);
                  if (loc.OrderHeader == null)
                  {
                     //update location to be on the order
                     loc.OrderHeaderId = orderNumber.OrderHeaderId;
                     db.SaveChanges();
                  }
               }

               // Sorting happens after binding, so the order that was bound is the first query
               // result, not the first item after sorting.
               orderNumbers = orderNumbers.OrderBy(o => o.CompartmentSequence).ToList();
               return Json(orderNumbers, JsonRequestBehavior.AllowGet);
            }
         }
         catch (Exception ex)
         {
            // The exception goes only to the log; the client receives a generic message.
            Logger.ErrorException("Error getting verify orders", ex);
            return Json(JsonResponse.Error("Error getting Order(s)"), JsonRequestBehavior.AllowGet);
         }
      }
   }
}

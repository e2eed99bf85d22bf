/*
 * Answers a packing device's scan with JSON rows that each pair one order with one cart. The scan
 * is first matched as a cart label: if it matches, the cart's orders are gathered from the lines
 * now on it and from shipping boxes of lines that left it. If it does not match, the scan is
 * turned into an order reference and looked up by order number. GetPackOrdersByOrderNumber adds
 * rows to a shared list, prefixing "Packed - " to carts a line has already left, and the caller
 * then strips that prefix or drops the row. GetUnavailableCarts lists the cart labels held by
 * other orders.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using MvcPaging;
using Newtonsoft.Json;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Device verification runs first; if it fails, the error is returned as JSON and nothing
        /// else is read.
        /// </summary>
        public ActionResult GetPackOrders(string deviceKey, string macAddr, string cartScan)
        {
            var errCheck = VerifyDevice(deviceKey, macAddr);
            if (errCheck.HasError)
                return Json(JsonResponse.Error(errCheck.ErrorMessage), JsonRequestBehavior.AllowGet);

            var device = errCheck.Data;

            // These settings come from the request's item bag, not the Settings property, and must
            // be set before this action runs because every row reads CreateShippingLPN from them.
            var settings = (AppSettings)HttpContext.Items["settings"];

            var results = new List<SmPackCart>();
            var cart = Db.Carts.FirstOrDefault(c => c.Label == cartScan);
            if (cart != null)
            {
                // Each order appears once here even if many of its lines sit on the cart.
                var orderIds = cart.CurrentCartOrderDetails.Select(c => c.OrderHeaderId).Distinct().ToList();

                var allExist = Db.OrderHeaders.Where(oh => orderIds.Contains(oh.Id)).ToList();
                // All() is true on an empty list, so the Count check stops a cart whose orders
                // were not found from taking this branch.
                if (allExist.All(oh => oh.CartCompartment != null) && allExist.Count > 0)
                {
                    foreach (var item in orderIds)
                    {
                        var orderHeader = Db.OrderHeaders.Find(item);

                        // Collects the distinct carts now holding any line of the order, so an
                        // order split across carts A and B gives two rows, one labelled A and one
                        // labelled B.
                        var carts = Db.OrderHeaders.Include(oh1 => oh1.OrderDetails).Where(oh1 => oh1.Id == orderHeader.Id)
                            .Select(oh => oh.OrderDetails.Where(od => od.CurrentCart != null).Select(od => od.CurrentCart).Distinct()).FirstOrDefault();

                        if (carts != null)
                        {
                            foreach (var curCart in carts)
                            {
                                results.Add(new SmPackCart
                                {
                                    CartLabel = curCart.Label,
                                    OrderHeaderId = orderHeader.Id,
                                    OrderNumber = orderHeader.OrderNumber,
                                    OrderNotes = orderHeader.Notes,
                                    CompartmentName = orderHeader.CartCompartment == null ? "" : orderHeader.CartCompartment.CompartmentName,
                                    TotalCube = orderHeader.OrderDetails.Sum(oh => oh.CubeTotal),
                                    TotalWeight = orderHeader.OrderDetails.Sum(oh => oh.WeightTotal),
                                    BoxType = "",
                                    AdditionalCarts = new List<String> { curCart.Label },
                                    PromptForLPN = !settings.CreateShippingLPN,
                                    HasShorts = orderHeader.OrderStatus == OrderStatus.Complete,
                                    ShipMethod = orderHeader.ShipMethod,
                                    Country = orderHeader.CustomerCountry,
                                    IsBatch = orderHeader.Batch != null,
                                    StagingLocation = curCart.StagingLocation
                                });
                            }
                        }
                    }

                    // Orders that passed through this cart are added by order number; rows already
                    // present for the same order and label are skipped there.
                    var previousCarts = cart.PreviousCartOrderDetails.Select(od => od.ShippingBoxes);
                    if (previousCarts != null)
                    {
                        foreach (var boxes in previousCarts)
                        {
                            foreach (var box in boxes)
                                results = GetPackOrdersByOrderNumber(box.OrderHeader.OrderNumber, settings, results, device, cartScan);
                        }
                    }
                    results = results.OrderBy(x => x.OrderNumber).ToList();
                }
                else if (orderIds.Count == 1)
                {
                    // A single order on the cart that has no compartment is looked up by order
                    // number, which also picks up its lines on previous carts.
                    results = GetPackOrdersByOrderNumber(allExist[0].OrderNumber, settings, results, device, cartScan);
                }
                else
                {
                    // With several orders where some lack a compartment, only orders reached
                    // through the cart's previous lines' shipping boxes are listed.
                    foreach (var boxes in cart.PreviousCartOrderDetails.Select(od => od.ShippingBoxes))
                    {
                        foreach (var box in boxes)
                            results = GetPackOrdersByOrderNumber(box.OrderHeader.OrderNumber, settings, results, device, cartScan);
                    }
                }

                if (!results.Any())
                    return Json(JsonResponse.Error("No orders found on cart"), JsonRequestBehavior.AllowGet);

                // Remove(0, 9) strips the nine-character "Packed - " prefix. The match is on label
                // alone, so a plain row from any order with that label causes removal. Example:
                // rows "Packed - C1" and "C1" leave only "C1", while a lone "Packed - C2" becomes
                // "C2".
                for (int i = 0; i < results.Count; ++i)
                {
                    var r = results[i];
                    if (r.CartLabel.StartsWith("Packed - "))
                    {
                        string cartLabel = r.CartLabel.Remove(0, 9);
                        if (results.FirstOrDefault(c => c.CartLabel == cartLabel) != null)
                        {
                            results.Remove(r);
                            // Stepping back keeps the element that moved into slot i from being
                            // skipped.
                            --i;
                        }
                        else
                        {
                            r.CartLabel = cartLabel;
                            r.AdditionalCarts.Clear();
                            r.AdditionalCarts.Add(cartLabel);
                        }
                    }
                }

                // Sets the final order of the response: by cart label, then by order number.
                results = results.OrderBy(c => c.CartLabel).ThenBy(c => c.OrderNumber).ToList();
                return Json(results, JsonRequestBehavior.AllowGet);
            }

            // This is reached if no cart is found
            if (Settings.Ecommerce && Settings.IsShipStation)
            {
                // No cart matched, so the scan is an order reference; a non-empty converted value
                // replaces it, otherwise the raw scan is used.
                string convert = ShipStationConvert(cartScan);
                if (!string.IsNullOrEmpty(convert))
                    cartScan = convert;
            }
            else
            {
                // A non-empty scan that CheckOrder cannot resolve is an error; an empty scan
                // passes through as empty.
                var checkOrder = CheckOrder(cartScan);
                if (string.IsNullOrEmpty(checkOrder) && !string.IsNullOrEmpty(cartScan))
                    return Json(JsonResponse.Error("Error with order scan"), JsonRequestBehavior.AllowGet);

                cartScan = checkOrder;
            }

            // it wasn't a cart number, search for an order
            results = GetPackOrdersByOrderNumber(cartScan, settings, results, device, cartScan);
            // Same "Packed - " clean-up as on the cart path, applied to rows from the order
            // lookup.
            for (int i = 0; i < results.Count; ++i)
            {
                var r = results[i];
                if (r.CartLabel.StartsWith("Packed - "))
                {
                    string cartLabel = r.CartLabel.Remove(0, 9);
                    if (results.FirstOrDefault(c => c.CartLabel == cartLabel) != null)
                    {
                        results.Remove(r);
                        --i;
                    }
                    else
                    {
                        r.CartLabel = cartLabel;
                        r.AdditionalCarts.Clear();
                        r.AdditionalCarts.Add(cartLabel);
                    }
                }
            }

            if (!results.Any())
                return Json(JsonResponse.Error("No orders found on cart"), JsonRequestBehavior.AllowGet);

            results = results.OrderBy(c => c.CartLabel).ThenBy(c => c.OrderNumber).ToList();
            // This path serializes with Newtonsoft and returns raw content instead of the MVC Json
            // helper.
            return Content(JsonConvert.SerializeObject(results), "application/json");
        }

        /// <summary>
        /// Takes no device key and returns the order number with the labels of carts holding lines
        /// of any other order.
        /// </summary>
        public ActionResult GetUnavailableCarts(string orderNumber)
        {
            SmOrder order = new SmOrder();
            order.OrderNumber = orderNumber;

            // The query is read only and untracked; Distinct gives each cart label once.
            order.UnavailableCarts = Db.OrderDetails.Where(od => od.OrderHeader.OrderNumber != order.OrderNumber && od.CurrentCart != null).AsNoTracking().Select(od => od.CurrentCart.Label).Distinct().ToList();
            return Json(order, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Appends to and returns the same list; an unknown order number returns it unchanged.
        /// </summary>
        private List<SmPackCart> GetPackOrdersByOrderNumber(string orderNumber, AppSettings settings, List<SmPackCart> results, Device device, string cartScan)
        {
            var orderHeader = Db.OrderHeaders.FirstOrDefault(oh => oh.OrderNumber == orderNumber);
            if (orderHeader == null)
                return results;

            // Lines still on a cart give that cart's label; lines already taken off a cart give
            // "Packed - " and the label of the cart they left.
            foreach (var od in orderHeader.OrderDetails)
            {
                // A line's current cart takes precedence over its previous one; lines with neither
                // are skipped.
                var curCart = od.CurrentCart ?? od.PreviousCart;
                if (curCart == null)
                    continue;
                var label = od.CurrentCart != null ? curCart.Label : "Packed - " + curCart.Label;
                // Several lines on one cart give a single row, since rows are keyed by order id
                // and label.
                if (results.Any(r => r.OrderHeaderId == orderHeader.Id && r.CartLabel == label))
                    continue;

                results.Add(new SmPackCart
                {
                    CartLabel = label,
                    OrderHeaderId = orderHeader.Id,
                    OrderNumber = orderHeader.OrderNumber,
                    OrderNotes = orderHeader.Notes,
                    CompartmentName = orderHeader.CartCompartment == null ? "" : orderHeader.CartCompartment.CompartmentName,
                    TotalCube = orderHeader.OrderDetails.Sum(oh => oh.CubeTotal),
                    TotalWeight = orderHeader.OrderDetails.Sum(oh => oh.WeightTotal),
                    BoxType = "",
                    AdditionalCarts = new List<String> { label },
                    PromptForLPN = !settings.CreateShippingLPN,
                    HasShorts = orderHeader.OrderStatus == OrderStatus.Complete,
                    ShipMethod = orderHeader.ShipMethod,
                    Country = orderHeader.CustomerCountry,
                    IsBatch = orderHeader.Batch != null,
                    StagingLocation = curCart.StagingLocation
                });
            }
            return results;
        }
    }
}

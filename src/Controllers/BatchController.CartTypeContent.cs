/*
 * Builds the JSON rows for a grid of open orders that are not yet in a cart compartment, either
 * for one named cart type or, when the cart is "Unassigned", for orders with no cart type. It
 * first resolves a fallback location that the helper methods receive with each order. The
 * Settings.PackOneSystem flag and the oneDetail argument decide whether orders with only one
 * distinct item are left out. The matching orders are loaded, mapped to CartTypeGrid rows through
 * helper methods of the class, and serialized with Json.NET.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Models.DatabaseModels;
using System;
using Newtonsoft.Json;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        /// <summary>
        /// Takes a cart type name, or the literal "Unassigned", and a flag that matters only when
        /// Settings.PackOneSystem is on. All six queries share the same base filter: status neither
        /// Complete nor InProcess, pick method not SinglePickOnly, and no CartCompartmentId.
        /// </summary>
        public ActionResult CartTypeContent(string cart, bool oneDetail = false)
        {
            // Looks for a location whose DisplayName is exactly "UNKNOWN". If there is none, the
            // id from AllocationService.GetDummyLocationId is used instead. Either result is
            // passed unchanged to GetAllocationZone and GetPutawayZone for every row.
            var unknown = Db.Locations.FirstOrDefault(l => l.DisplayName == "UNKNOWN");
            if (unknown == null)
            {
                // If no location has this id either, unknown stays null, and the helpers receive
                // null.
                var dummyId = AllocationService.GetDummyLocationId();
                unknown = Db.Locations.FirstOrDefault(l => l.Id == dummyId);
            }
            // Starts as an empty list, so if no branch below assigns it, the projection yields an
            // empty array.
            var orderHeaders = new List<OrderHeader>();
            List<CartTypeGrid> orderHeaderList;
            // The comparison is case-sensitive and exact. "unassigned" is treated as a cart type
            // name, and the lookup below then throws unless a cart type has that name.
            if (cart != "Unassigned")
            {
                // With PackOneSystem off, or with oneDetail true, the filter does not look at item
                // counts. Only PackOneSystem with oneDetail false adds the rule that an order must
                // hold more than one distinct item.
                if (Settings.PackOneSystem)
                {
                    if (oneDetail)
                    {
                        // First throws InvalidOperationException when no cart type has this name,
                        // so an unknown name fails the request rather than returning an empty
                        // list.
                        var cartId = Db.CartTypes.First(c => c.Name == cart).Id;
                        orderHeaders = Db.OrderHeaders.Include(orderHeader => orderHeader.CartType)
                                            .Include(orderHeader => orderHeader.Zone)
                                            .Include(orderHeader => orderHeader.OrderDetails)
                                            .Where(
                                                orderHeader =>
                                                    orderHeader.OrderStatus != OrderStatus.Complete &&
                                                    orderHeader.OrderStatus != OrderStatus.InProcess &&
                                                    orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                                                    orderHeader.CartCompartmentId == null &&
                                                    orderHeader.CartTypeId == cartId)
                                            .ToList();
                    }
                    else
                    {
                        var cartId = Db.CartTypes.First(c => c.Name == cart).Id;
                        // The distinct-count test compares ItemMasterId values, not lines. An
                        // order with three lines that all share one ItemMasterId has a distinct
                        // count of 1 and is excluded. An order with two different items has a
                        // count of 2 and is kept.
                        orderHeaders = Db.OrderHeaders.Include(orderHeader => orderHeader.CartType)
                                            .Include(orderHeader => orderHeader.Zone)
                                            .Include(orderHeader => orderHeader.OrderDetails)
                                            .Where(
                                                orderHeader =>
                                                    orderHeader.OrderStatus != OrderStatus.Complete &&
                                                    orderHeader.OrderStatus != OrderStatus.InProcess &&
                                                    orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                                                    orderHeader.OrderDetails.Select(d => d.ItemMasterId).Distinct().Count() > 1 &&
                                                    orderHeader.CartCompartmentId == null &&
                                                    orderHeader.CartTypeId == cartId)
                                            .ToList();
                    }
                }
                else
                {
                    // Without PackOneSystem, this is the same filter as the oneDetail branch
                    // above, keyed to the named cart type.
                    var cartId = Db.CartTypes.First(c => c.Name == cart).Id;
                    orderHeaders = Db.OrderHeaders.Include(orderHeader => orderHeader.CartType)
                                        .Include(orderHeader => orderHeader.Zone)
                                        .Include(orderHeader => orderHeader.OrderDetails)
                                        .Where(
                                            orderHeader =>
                                                orderHeader.OrderStatus != OrderStatus.Complete &&
                                                orderHeader.OrderStatus != OrderStatus.InProcess &&
                                                orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                                                orderHeader.CartCompartmentId == null &&
                                                orderHeader.CartTypeId == cartId)
                                        .ToList();
                }
            }
            else
            {
                // This branch mirrors the named-cart logic, but it matches orders whose CartTypeId
                // is null instead of a looked-up id.
                if (Settings.PackOneSystem)
                {
                    if (oneDetail)
                    {
                        // This branch keeps single-item orders, because oneDetail is true.
                        orderHeaders = Db.OrderHeaders.Include(orderHeader => orderHeader.CartType)
                                           .Include(orderHeader => orderHeader.Zone)
                                           .Include(orderHeader => orderHeader.OrderDetails)
                                           .Where(
                                               orderHeader =>
                                                   orderHeader.OrderStatus != OrderStatus.Complete &&
                                                   orderHeader.OrderStatus != OrderStatus.InProcess &&
                                                   orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                                                   orderHeader.CartCompartmentId == null &&
                                                   orderHeader.CartTypeId == null)
                                           .ToList();
                    }
                    else
                    {
                        // This is the same more-than-one-distinct-item rule as the named-cart
                        // branch, applied to orders with no cart type.
                        orderHeaders = Db.OrderHeaders.Include(orderHeader => orderHeader.CartType)
                                           .Include(orderHeader => orderHeader.Zone)
                                           .Include(orderHeader => orderHeader.OrderDetails)
                                           .Where(
                                               orderHeader =>
                                                   orderHeader.OrderStatus != OrderStatus.Complete &&
                                                   orderHeader.OrderStatus != OrderStatus.InProcess &&
                                                   orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                                                   orderHeader.CartCompartmentId == null &&
                                                   orderHeader.CartTypeId == null &&
                                                   orderHeader.OrderDetails.Select(d => d.ItemMasterId).Distinct().Count() > 1)
                                           .ToList();
                    }
                }
                else
                {
                    // This filter is the same as the oneDetail branch above.
                    orderHeaders = Db.OrderHeaders.Include(orderHeader => orderHeader.CartType)
                                       .Include(orderHeader => orderHeader.Zone)
                                       .Include(orderHeader => orderHeader.OrderDetails)
                                       .Where(
                                           orderHeader =>
                                               orderHeader.OrderStatus != OrderStatus.Complete &&
                                               orderHeader.OrderStatus != OrderStatus.InProcess &&
                                               orderHeader.OrderPickMethod != OrderPickMethod.SinglePickOnly &&
                                               orderHeader.CartCompartmentId == null &&
                                               orderHeader.CartTypeId == null)
                                       .ToList();
                }
            }

            // The mapping runs on the already materialized list, so it can call ordinary C#
            // helpers such as GetItem, which a LINQ to Entities query could not translate. Zone is
            // guarded by ZoneId, while Area, CartType and Vendor are guarded by their navigation
            // properties. Worked example for TotalCube: detail quantities 3 and 2 with ItemCube
            // values 0.5 and 1.25 give 3×0.5 + 2×1.25 = 4.0. TotalQuantity and TotalCube are zero
            // when an order has no details. Value carries the order id so that a selection can
            // refer back to the order.
            orderHeaderList = orderHeaders.Select(orderHeader => new CartTypeGrid
            {
                CartTypeName = orderHeader.CartType != null ? orderHeader.CartType.Name : "",
                OrderNumber = orderHeader.OrderNumber,
                OrderStatus = orderHeader.OrderStatus.ToString(),
                CreateDateTime = orderHeader.CreateDateTime,
                Sequence = orderHeader.Sequence,
                Zone = orderHeader.ZoneId != null ? orderHeader.Zone.Name : "",
                Area = orderHeader.Area != null ? orderHeader.Area.Name : "",
                AllocatedZone = GetAllocationZone(orderHeader, unknown),
                CustomerName = orderHeader.CustomerName,
                CustomerCountry = orderHeader.CustomerCountry,
                ShipMethod = orderHeader.ShipMethod,
                VendorName = orderHeader.Vendor != null ? orderHeader.Vendor.VendorName : null,
                StopNumber = orderHeader.StopNumber,
                LineCount = orderHeader.OrderDetails.Count(),
                TotalQuantity =
                    orderHeader.OrderDetails.Any()
                        ? orderHeader.OrderDetails.Sum(od => od.Quantity)
                        : 0,
                TotalCube =
                    orderHeader.OrderDetails.Count > 0
                        ? orderHeader.OrderDetails.Sum(od => (decimal)od.Quantity * od.ItemMaster.ItemCube)
                        : 0.0M,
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
                PutawayZone = GetPutawayZone(orderHeader, unknown)
            }).ToList();

            // When nothing matches, the response body is the JSON array "[]". Property names
            // follow the CartTypeGrid members as Json.NET serializes them by default.
            return Content(JsonConvert.SerializeObject(orderHeaderList), "application/json");
        }
    }
}

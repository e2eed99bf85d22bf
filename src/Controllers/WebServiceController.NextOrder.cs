/*
 * Serves a tablet's request for the next order to pick. It verifies the device and, if a specific
 * order was named, resolves that number and releases the order from Hold. Then, under a per-host
 * lock, it queries candidate orders, allocates pick locations to each in turn and takes the first
 * one that passes the location, Unknown-location and user-zone checks. The chosen order's open
 * lines are claimed for the device, the order is locked, and a view model with line details,
 * surplus on-hand quantities and carts held by other orders is returned as JSON.
 */
namespace TabletDirector.Controllers
{
  using System;
  using System.Collections.Generic;
  using System.Data.Entity;
  using System.Diagnostics;
  using System.Linq;
  using System.Web.Mvc;

  using Filters;

  using Models;
  using Models.ControllerModels;
  using Models.DatabaseModels;
  using Models.Enums;
  using Models.PushApiModels;
  using Models.ServiceModels;
  using UOM = TabletDirector.Models.Enums.UOM;

  public partial class WebServiceController : Controller {
    /// <summary>
    /// orderNumber may be null or empty, in which case whichever order comes first in the query
    /// ordering is taken. reallocate makes every candidate go through ReallocateOrder instead of
    /// only allocating lines without a location. All results are JSON with GET allowed.
    /// </summary>
    public ActionResult NextOrder(string deviceKey, string macAddr, int userId, string orderNumber, bool reallocate = false)
    {
      // One stopwatch is reused across phases and is stopped, logged and reset between them, so
      // each Debug timing covers only its own phase.
      var sw = Stopwatch.StartNew();
      // A device that fails verification gets an error object before any database write happens.
      var devCheck = this.VerifyDevice(deviceKey, macAddr);
      if (devCheck.HasError)
      {
        return Json(JsonResponse.Error(devCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
      }

      // The device entity is loaded by the verified id so that it can be attached to the claimed
      // order lines later in this same context.
      var dev = this.Db.Devices.Find(devCheck.Data.Id);
      this.ResetActiveLines(deviceKey, macAddr);

      // These are the zone ids assigned to the user. A candidate is accepted only when at least
      // one open line's item product line id is in this list, so a user with no zones never
      // receives an order.
      var userZoneIds = this.Db.UserZones.Where(uz => uz.UserId == userId).Select(uz => uz.ZoneId).ToList();

      var user = this.Db.Users.Find(userId);
      // forceVendorId stays null unless the user's group has a vendor. When it is set, both
      // queries drop orders from other vendors but still keep orders that have no vendor.
      int? forceVendorId = null;

      if (user.Group.Vendor != null)
      {
        forceVendorId = user.Group.VendorId;
      }
      // When e-commerce with ShipStation is enabled, a supplied number is first mapped through
      // ShipStationConvert; the original is kept if the conversion returns empty.
      if (!string.IsNullOrEmpty(orderNumber))
      {
        if (this.Settings.Ecommerce && this.Settings.IsShipStation)
        {
          var shipStation = this.ShipStationConvert(orderNumber);
          if (!string.IsNullOrEmpty(shipStation))
          {
            orderNumber = shipStation;
          }
        }
        // The number as it was before CheckOrder is kept so the error can name what the tablet
        // asked for when CheckOrder returns empty.
        var resendOrder = orderNumber;
        orderNumber = this.CheckOrder(orderNumber);
        if (string.IsNullOrEmpty(orderNumber) && !string.IsNullOrEmpty(resendOrder))
        {
          return Json(JsonResponse.Error("Error finding order" + resendOrder), JsonRequestBehavior.AllowGet);
        }
      }

      // An order on Hold that the tablet names explicitly is set to Available and saved before the
      // search. Neither query below matches Hold orders, so without this step it could not be
      // found.
      if (!string.IsNullOrWhiteSpace(orderNumber))
      {
        var order = this.Db.OrderHeaders.FirstOrDefault(x => x.OrderNumber == orderNumber);
        if (order != null && order.OrderStatus == OrderStatus.Hold)
        {
          this.Logger.Debug("Auto releasing order: {0}", orderNumber);
          order.OrderStatus = OrderStatus.Available;
          this.Db.SaveChanges();
        }
      }

      // Logs the time taken by device checks, number resolution and the hold release, before the
      // order search starts.
      sw.Stop();
      this.Logger.Debug("Beginning to Order query: {0}", sw.Elapsed.TotalSeconds);
      sw.Reset();
      sw.Start();

      // With ReAllocateUnknowns off, lines whose pick location is this dummy id are treated like
      // lines with no location and trigger allocation.
      var dummyLoc = this.AllocationService.GetDummyLocationId();

      try
      {
        this.Logger.Debug("Getting next order for device: {0} ({1}), specific order: {2}", deviceKey, dev.Name, orderNumber);

        var inOrders = new List<int>();

        // Selection and claiming run inside a lock looked up by request host, so requests for the
        // same host cannot allocate and claim orders concurrently.
        lock (LocksDictionary[this.Request.Url.Host])
        {

          List<OrderHeader> orders = null;
          List<OrderHeader> vendorSpecificOrders = null;
          // Users without an area see only orders without an area; users with an area see only
          // orders in that area. Each branch runs two queries: first, InProcess orders with open
          // lines already assigned to this device; second, any order that is neither Complete nor
          // Hold and has open lines assigned to no device. Both queries exclude batched,
          // cart-typed and batch-pick-only orders and sort by Sequence, then ship date, then
          // create date.
          if (user.AreaId == null)
          {
            orders = this.Db.OrderHeaders.AsNoTracking().Where(
              oh => (oh.OrderStatus == OrderStatus.InProcess &&
                (orderNumber == null || oh.OrderNumber == orderNumber) &&
                (oh.VendorId == null || forceVendorId == null || forceVendorId == oh.VendorId) &&
                oh.BatchId == null &&
                oh.CartTypeId == null &&
                oh.OrderPickMethod != OrderPickMethod.BatchPickOnly &&
                oh.AreaId == null &&
                oh.OrderDetails.Any(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.DeviceId == dev.Id)))
              .OrderBy(oh => oh.Sequence)
              .ThenBy(oh => oh.ShipDateTime)
              .ThenBy(oh => oh.CreateDateTime)
              .ToList();

            // Because this query only excludes Complete and Hold, orders in any other status, not
            // just InProcess, can be picked up through their unassigned lines.
            vendorSpecificOrders = this.Db.OrderHeaders.AsNoTracking().Where(
              oh => (oh.OrderStatus != OrderStatus.Complete &&
                     oh.OrderStatus != OrderStatus.Hold &&
                     (orderNumber == null || oh.OrderNumber == orderNumber) &&
                     (oh.VendorId == null || forceVendorId == null || forceVendorId == oh.VendorId) &&
                     oh.BatchId == null &&
                     oh.CartTypeId == null &&
                     oh.OrderPickMethod != OrderPickMethod.BatchPickOnly &&
                     oh.AreaId == null &&
                     oh.OrderDetails.Any(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.DeviceId == null)))
              .OrderBy(oh => oh.Sequence)
              .ThenBy(oh => oh.ShipDateTime)
              .ThenBy(oh => oh.CreateDateTime)
              .ToList();

          }
          else
          {
            orders = this.Db.OrderHeaders.AsNoTracking().Where(
              oh => (oh.OrderStatus == OrderStatus.InProcess &&
                     oh.AreaId == user.AreaId &&
                     (orderNumber == null || oh.OrderNumber == orderNumber) &&
                     (oh.VendorId == null || forceVendorId == null || forceVendorId == oh.VendorId) &&
                     oh.BatchId == null &&
                     oh.CartTypeId == null &&
                     oh.OrderPickMethod != OrderPickMethod.BatchPickOnly &&
                     oh.OrderDetails.Any(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.DeviceId == dev.Id)))
              .OrderBy(oh => oh.Sequence)
              .ThenBy(oh => oh.ShipDateTime)
              .ThenBy(oh => oh.CreateDateTime)
              .ToList();

            vendorSpecificOrders = this.Db.OrderHeaders.AsNoTracking().Where(
              oh => (oh.OrderStatus != OrderStatus.Complete &&
                     oh.OrderStatus != OrderStatus.Hold &&
                     oh.AreaId == user.AreaId &&
                     (orderNumber == null || oh.OrderNumber == orderNumber) &&
                     (oh.VendorId == null || forceVendorId == null || forceVendorId == oh.VendorId) &&
                     oh.BatchId == null &&
                     oh.CartTypeId == null &&
                     oh.OrderPickMethod != OrderPickMethod.BatchPickOnly &&
                     oh.OrderDetails.Any(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && od.DeviceId == null)))
              .OrderBy(oh => oh.Sequence)
              .ThenBy(oh => oh.ShipDateTime)
              .ThenBy(oh => oh.CreateDateTime)
              .ToList();
          }


          // Orders already worked by this device come first, so the loop resumes them before
          // starting unassigned ones. An order with both device-owned and unassigned open lines
          // appears in both lists.
          var allOrders = new List<OrderHeader>();
          allOrders.AddRange(orders);
          allOrders.AddRange(vendorSpecificOrders);

          sw.Stop();
          this.Logger.Debug("Order Query: {0}", sw.Elapsed.TotalSeconds);

          this.Logger.Debug($"Number of orders to look through {allOrders.Count}");

          sw.Reset();

          // fpw times each candidate's allocation and its checks separately from the overall
          // search timer.
          var fpw = new Stopwatch();

          // Distinct in LINQ to Objects keeps first occurrences in order, so an order found by
          // both queries is tried once, at its earlier position. For example, ids [7,3] and [3,9]
          // become [7,3,9].
          inOrders = allOrders.Select(o => o.Id).Distinct().ToList();
          this.Logger.Debug($"Number of orders to look through {inOrders.Count}");

          sw.Start();

          OrderHeader transfer = null;

          var ordercount = 0;

          // Each candidate is allocated, reloaded through the tracked set and checked. A rejected
          // candidate hands the lines returned by its allocation call to UnallocatePartial and the
          // loop moves on; the first accepted candidate ends the loop.
          foreach (var orderId in inOrders)
          {
            // ordercount counts the candidates examined so far, including rejected ones.
            ordercount++;
            this.Logger.Debug($"Orders allocated {ordercount}");

            fpw.Reset();
            fpw.Start();

            IEnumerable<int> eligableLines = null;

            // currentOrder comes from the untracked query, so its line locations reflect the state
            // from before this iteration's allocation.
            var currentOrder = allOrders.FirstOrDefault(o => o.Id == orderId);
            // When reallocate is set, ReallocateOrder always runs. With ReAllocateUnknowns off,
            // allocation runs when any open line has no location or sits on the dummy location.
            // With it on, allocation runs when any line, open or not, has no location. Otherwise
            // eligableLines stays null and a rejection unallocates nothing.
            if (reallocate)
            {
              eligableLines = this.AllocationService.ReallocateOrder(orderId);
            }
            else if (!this.Settings.ReAllocateUnknowns)
            {
              if (currentOrder.OrderDetails.Any(od => (od.PickLocationId == null || od.PickLocationId == dummyLoc) && od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed))
              {
                eligableLines = this.AllocationService.AllocateOrder(orderId);
              }
            }
            else if (currentOrder.OrderDetails.Any(od => od.PickLocationId == null))
            {
              eligableLines = this.AllocationService.AllocateOrder(orderId);
            }

            fpw.Stop();
            this.Logger.Debug("Time to allocate {0}", fpw.Elapsed.TotalSeconds);

            fpw.Reset();
            fpw.Start();

            // The order is reloaded with Find rather than reusing currentOrder, because
            // currentOrder was loaded without tracking and the status changes below must be saved
            // through this context.
            var finalOrder = this.Db.OrderHeaders.Find(orderId);

            // Any line still without a location rejects the order, including lines that are
            // already complete or packed.
            if (finalOrder.OrderDetails.Any(od => od.PickLocationId == null))
            {
              this.Logger.Debug("Allocation failed or order has a null pick location");
              if (eligableLines != null && eligableLines.Any())
              {
                this.AllocationService.UnallocatePartial(eligableLines);
              }
              fpw.Stop();
              this.Logger.Debug("Time to make sure the order can be used {0}", fpw.Elapsed.TotalSeconds);
              continue;
            }
            var orderNonComplete = finalOrder.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed);
            if (orderNonComplete.Any())
            {
              // This rejects when every open line has no location or a location named Unknown
              // (case-insensitive), unless the user's group has EnterPickOrder. For example, two
              // open lines both on Unknown reject the order, while one Unknown line and one on a
              // named location pass.
              if (orderNonComplete.All(od => od.PickLocation == null || od.PickLocation.Name.Equals("Unknown", StringComparison.OrdinalIgnoreCase)) && !user.Group.EnterPickOrder)
              {
                this.Logger.Debug("Allocation failed or order lines are all unknown");
                // With AutoSetUnknowsToHold on, the order is put on Hold and saved instead, and
                // its allocated lines are left in place. Hold keeps it out of both queries until a
                // tablet names it and it is auto-released above.
                if (this.Settings.AutoSetUnknowsToHold)
                {
                  var unknownEligableLines = finalOrder.OrderDetails.Where(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed);
                  if (unknownEligableLines.All(od => od.PickLocation == null || od.PickLocation.Name.Equals("Unknown", StringComparison.OrdinalIgnoreCase)))
                  {
                    finalOrder.OrderStatus = OrderStatus.Hold;
                    this.Db.SaveChanges();
                    fpw.Stop();
                    this.Logger.Debug("Time to make sure the order can be used {0}", fpw.Elapsed.TotalSeconds);
                    continue;
                  }
                }
                if (eligableLines != null && eligableLines.Any())
                {
                  this.AllocationService.UnallocatePartial(eligableLines);
                }
                fpw.Stop();
                this.Logger.Debug("Time to make sure the order can be used {0}", fpw.Elapsed.TotalSeconds);
                continue;
              }
            }

            // This rejects when no open line's item product line id is among the user's zones. A
            // single matching line is enough to accept the whole order, including lines from other
            // zones.
            if (!finalOrder.OrderDetails.Any(od => od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed && userZoneIds.Contains(od.ItemMaster.ProductLineId)))
            {
              this.Logger.Debug("Allocation failed or order lines are not in user zone");
              if (eligableLines != null && eligableLines.Any())
              {
                this.AllocationService.UnallocatePartial(eligableLines);
              }
              fpw.Stop();
              this.Logger.Debug("Time to make sure the order can be used {0}", fpw.Elapsed.TotalSeconds);
              continue;
            }

            // The accepted order is the tracked entity, so the line claims and the lock below
            // reach the database on SaveChanges.
            transfer = finalOrder;
            fpw.Stop();
            this.Logger.Debug("Time to make sure the order can be used {0}", fpw.Elapsed.TotalSeconds);
            break;
          }
          sw.Stop();
          this.Logger.Debug("Time to find an order {0}", sw.Elapsed.TotalSeconds);

          sw.Reset();
          sw.Start();

          // When nothing was accepted and a number was requested, a vendor mismatch and an unknown
          // number each get their own message. A known order that simply failed the checks falls
          // through to the generic no-lines error.
          if (transfer == null)
          {
            if (!string.IsNullOrEmpty(orderNumber))
            {
              var existingOrder = this.Db.OrderHeaders.FirstOrDefault(o => o.OrderNumber == orderNumber);
              if (existingOrder != null)
              {
                if (existingOrder.VendorId != null && user.Group.VendorId != null && existingOrder.VendorId != user.Group.VendorId)
                {
                  return Json(JsonResponse.Error("User only has permissions to orders from vendor: " + user.Group.Vendor.VendorName), JsonRequestBehavior.AllowGet);
                }
              }
              else
              {
                return Json(JsonResponse.Error("Order: " + orderNumber + " was not found"), JsonRequestBehavior.AllowGet);
              }
            }

            this.Logger.Debug("no order found");
            return Json(JsonResponse.Error("No Order lines found"), JsonRequestBehavior.AllowGet);
          }

          this.Logger.Debug("device {0}, found order {1}, seq {2}", deviceKey, transfer.OrderNumber, transfer.Sequence);

          // These are the labels for order-header custom fields; any of the five slots without a
          // label row falls back to "Custom Field N".
          var lables = this.Db.CustomFieldLabels.Where(f => f.FieldType == CustomFieldType.OrderHeader).ToList();
          SmOrder order;

          // PrioritySequence orders lines by PresentationPriority, then location pick sequence,
          // then location name, and also sends each line's Color. Every other setting orders by
          // location pick sequence, then line Sequence, then location name, and leaves Color
          // unset. Both layouts include only lines that are not Complete or Packed.
          switch (this.Settings.PickDisplayMethod)
          {
            case PickDisplayMethod.PrioritySequence:
              order = new SmOrder
              {
                OrderNumber = transfer.OrderNumber,
                CustomerName = transfer.CustomerName,
                StopNumber = transfer.StopNumber,
                OrderNotes = transfer.Notes,
                CustomField1 = transfer.CustomField1,
                CustomField2 = transfer.CustomField2,
                CustomField3 = transfer.CustomField3,
                CustomField4 = transfer.CustomField4,
                CustomField5 = transfer.CustomField5.ToString(),
                CustomFieldLabel1 = lables.FirstOrDefault(f => f.Field == 1) == null ? "Custom Field 1" : lables.FirstOrDefault(f => f.Field == 1).DisplayName,
                CustomFieldLabel2 = lables.FirstOrDefault(f => f.Field == 2) == null ? "Custom Field 2" : lables.FirstOrDefault(f => f.Field == 2).DisplayName,
                CustomFieldLabel3 = lables.FirstOrDefault(f => f.Field == 3) == null ? "Custom Field 3" : lables.FirstOrDefault(f => f.Field == 3).DisplayName,
                CustomFieldLabel4 = lables.FirstOrDefault(f => f.Field == 4) == null ? "Custom Field 4" : lables.FirstOrDefault(f => f.Field == 4).DisplayName,
                CustomFieldLabel5 = lables.FirstOrDefault(f => f.Field == 5) == null ? "Custom Field 5" : lables.FirstOrDefault(f => f.Field == 5).DisplayName,

                ProNumber = transfer.ProNumber,
                BolNumber = transfer.BOLNumber,
                ShipMethod = transfer.ShipMethod,
                Sequence = transfer.Sequence,
                OrderLines = transfer.OrderDetails.Where(d => d.Status != OrderDetailStatus.Complete && d.Status != OrderDetailStatus.Packed)
                  .OrderBy(d => d.PresentationPriority)
                  .ThenBy(d => d.PickLocation.PickSequence)
                  .ThenBy(d => d.PickLocation.Name)
                  .Select(
                    od => new SmOrderLine
                    {
                      OrderDetailId = od.Id,
                      ItemNumber = od.ItemMaster.ItemNumber,
                      ItemDescription = od.ItemMaster.ItemDescription,
                      ItemImageUrl = od.ItemMaster.ImageUrl,
                      ItemUnitOfMeasure = od.UnitOfMeasure.ToUOMString(),
                      Location = od.PickLocation.Name,
                      LocationDisplay = od.PickLocation.DisplayName,
                      LocationType = (int)od.PickLocation.LocType,
                      Zone = od.OrderHeader.Area != null ? od.OrderHeader.Area.Name : null,
                      RequestedQuantity = od.Quantity,
                      IsPicked = od.OrderDetailPicks.Count > 0,
                      ItemRequiresLot = od.ItemMaster.RequireLotNumber,
                      ItemRequiresSerial = od.ItemMaster.RequireSerialNumber,
                      ItemAliases = od.ItemMaster.ItemAliases.Select(a => a.Value),
                      IsPrePick = od.PickLocation.LocType == LocationType.PrePick,
                      Notes = od.Notes,
                      Color = od.Color
                    }).ToList()
              };

              break;
            default:
              order = new SmOrder
              {
                OrderNumber = transfer.OrderNumber,
                CustomerName = transfer.CustomerName,
                StopNumber = transfer.StopNumber,
                CustomField1 = transfer.CustomField1,
                CustomField2 = transfer.CustomField2,
                CustomField3 = transfer.CustomField3,
                CustomField4 = transfer.CustomField4,
                CustomField5 = transfer.CustomField5.ToString(),
                CustomFieldLabel1 = lables.FirstOrDefault(f => f.Field == 1) == null ? "Custom Field 1" : lables.FirstOrDefault(f => f.Field == 1).DisplayName,
                CustomFieldLabel2 = lables.FirstOrDefault(f => f.Field == 2) == null ? "Custom Field 2" : lables.FirstOrDefault(f => f.Field == 2).DisplayName,
                CustomFieldLabel3 = lables.FirstOrDefault(f => f.Field == 3) == null ? "Custom Field 3" : lables.FirstOrDefault(f => f.Field == 3).DisplayName,
                CustomFieldLabel4 = lables.FirstOrDefault(f => f.Field == 4) == null ? "Custom Field 4" : lables.FirstOrDefault(f => f.Field == 4).DisplayName,
                CustomFieldLabel5 = lables.FirstOrDefault(f => f.Field == 5) == null ? "Custom Field 5" : lables.FirstOrDefault(f => f.Field == 5).DisplayName,

                ProNumber = transfer.ProNumber,
                BolNumber = transfer.BOLNumber,
                ShipMethod = transfer.ShipMethod,
                OrderNotes = transfer.Notes,
                Sequence = transfer.Sequence,
                OrderLines = transfer.OrderDetails.Where(d => d.Status != OrderDetailStatus.Complete && d.Status != OrderDetailStatus.Packed)
                  .OrderBy(d => d.PickLocation.PickSequence)
                  .ThenBy(d => d.Sequence)
                  .ThenBy(d => d.PickLocation.Name)
                  .Select(
                    od => new SmOrderLine
                    {
                      OrderDetailId = od.Id,
                      ItemNumber = od.ItemMaster.ItemNumber,
                      ItemDescription = od.ItemMaster.ItemDescription,
                      ItemImageUrl = od.ItemMaster.ImageUrl,
                      ItemUnitOfMeasure = od.UnitOfMeasure.ToUOMString(),
                      Location = od.PickLocation.Name,
                      LocationDisplay = od.PickLocation.DisplayName,
                      LocationType = (int)od.PickLocation.LocType,
                      Zone = od.OrderHeader.Area != null ? od.OrderHeader.Area.Name : null,
                      RequestedQuantity = od.Quantity,
                      IsPicked = od.OrderDetailPicks.Count > 0,
                      ItemRequiresLot = od.ItemMaster.RequireLotNumber,
                      ItemRequiresSerial = od.ItemMaster.RequireSerialNumber,
                      ItemAliases = od.ItemMaster.ItemAliases.Select(a => a.Value),
                      IsPrePick = od.PickLocation.LocType == LocationType.PrePick,
                      Notes = od.Notes
                    }).ToList()
              };
              break;



          }


          // grab on hand qantity
          foreach (var ol in order.OrderLines.ToList())
          {
            // Each returned line is claimed on its tracked detail: it gets this device, becomes
            // active and InProcess, and its header becomes InProcess with a timestamp. All of
            // these changes are saved by the single SaveChanges after the loop.
            var od = this.Db.OrderDetails.Single(d => d.Id == ol.OrderDetailId);
            od.Device = dev;
            od.PickActive = true;
            od.OrderHeader.OrderStatus = OrderStatus.InProcess;
            od.Status = OrderDetailStatus.InProcess;
            // The server's local time is converted into Settings.TimeZone. FindSystemTimeZoneById
            // throws for an id the system does not know, and that exception lands in the catch
            // below.
            od.OrderHeader.InProcessDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(this.Settings.TimeZone));
            ol.ReturnQuantity = 0;

            // PickLocationId has a value here because any candidate with a line lacking a location
            // was rejected in the loop.
            var total = this.InventoryService.GetInventoryQuantity(od.PickLocationId.Value, od.ItemMasterId);
            decimal invQty = 0;
            // Case lines convert on-hand units to cases; for example, 30 units with a CaseQuantity
            // of 12 give 2.5 cases. A missing or non-positive case quantity leaves invQty at 0.
            if (od.UnitOfMeasure == UOM.Case)
            {
              if (od.ItemMaster.CaseQuantity.HasValue && od.ItemMaster.CaseQuantity > 0)
              {
                invQty = total / (decimal)od.ItemMaster.CaseQuantity.Value;
              }
            }
            else
            {
              invQty = total;
            }

            // ReturnQuantity is the stock left over after the requested quantity. For example, 2.5
            // cases on hand for a 2-case line gives 0.5. When on-hand stock is zero or does not
            // exceed the request, it stays 0.
            if (invQty > 0 && od.Quantity < invQty)
            {
              ol.ReturnQuantity = invQty - od.Quantity;
            }
          }

          // OrderLock is set on the tracked header and pushed to the host service with the order
          // number. The SaveChanges between the two sends persists the lock together with every
          // line claim.
          transfer.OrderLock = true;
          this.HostService.SendOrderLock(new OrderLock { LockStatus = transfer.OrderLock, ReferenceNumber = transfer.OrderNumber });
          this.Db.SaveChanges();
          this.HostService.SendOrderLock(new OrderLock { LockStatus = transfer.OrderLock, ReferenceNumber = transfer.OrderNumber });

          // This untracked query lists the distinct labels of carts currently held by lines of any
          // other order, and returns them as unavailable carts.
          order.UnavailableCarts = this.Db.OrderDetails.Where(od => od.OrderHeader.OrderNumber != order.OrderNumber && od.CurrentCart != null).AsNoTracking().Select(od => od.CurrentCart.Label).Distinct().ToList();
          sw.Stop();
          this.Logger.Debug("Time to prepare the order for the ipad {0}", sw.Elapsed.TotalSeconds);
          return Json(order, JsonRequestBehavior.AllowGet);
        }
      }
      catch (Exception ex)
      {
        // Exceptions from anywhere in the try, including inside the lock body, are logged here.
        // The lock is released as the exception leaves its block.
        this.Logger.ErrorException("Execution Error", ex);
      }

      // This is reached only after a caught exception, since every other path returns earlier. It
      // sends a plain string rather than a JsonResponse error object.
      return Json("Error with Processing - Please check logs", JsonRequestBehavior.AllowGet);
    }
  }

}

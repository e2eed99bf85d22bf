/*
 * Marks a picked order as verified when a device calls in. Each endpoint checks the device and
 * loads the order. It then changes every order line's cart links: current cart to previous cart,
 * or back again when a pack-one order is unverified. A history row is written on a background
 * thread with its own DataContext. A completion message with one PickComplete per line is built
 * and passed to HostService. The request's DataContext is saved after each line change and again
 * around the host call.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using System.Xml.Serialization;
using Microsoft.AspNet.SignalR;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
  public partial class WebServiceController : Controller
  {

    #region Verify Methods

    /// <summary>
    /// Identifies the order by its OrderNumber string, not its database id. Once verified, it
    /// clears each line's current cart, unlinks the location holding the order and reports to the
    /// host. lpn is only passed on as RecordedLPN.
    /// </summary>
    public ActionResult VerifyOrderComplete(string deviceKey, string macAddr, string orderId, int userId, string lpn)
    {
      using (DataContext db = new DataContext(site.ConnectionString))
      {
        // The device is checked before any order lookup, so an unknown device gets an error
        // without order data being read.
        ErrorCheck<Device> dev = VerifyDevice(deviceKey, macAddr);
        if (dev == null || dev.Data == null)
          return Json(JsonResponse.Error("Error verifying device"), JsonRequestBehavior.AllowGet);
        // Only OrderDetails is included up front. Other navigations such as CurrentCart,
        // ItemMaster and OrderDetailPicks are reached later through the same open context.
        OrderHeader order = db.OrderHeaders.Include(d => d.OrderDetails).FirstOrDefault(d => d.OrderNumber == orderId);
        if (order == null)
          return Json(JsonResponse.Error("Error getting order to verify"));

        // Repeat calls on a verified order return success before any cart, history or host work.
        // The host is therefore sent this message only by the call that verifies the order.
        if (order.IsVerified)
          return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);

        // Find yields null for an unknown userId. The message then carries an empty UserId, while
        // each line's VerifiedUserId still stores the raw userId.
        var me = db.Users.Find(userId);
        foreach (OrderDetail detail in order.OrderDetails)
        {
          Cart currentCart = detail.CurrentCart;

          // The cart moves to PreviousCart rather than being dropped, so the PickComplete entries
          // built below can still report its label.
          detail.PreviousCartId = detail.CurrentCartId;
          detail.PreviousCart = currentCart;
          detail.CurrentCartId = null;
          detail.VerifyStatus = OrderDetailVerifyStatus.Verified;
          detail.VerifiedUserId = userId;
          // A cart row is deleted only when neither its current nor its previous collection holds
          // any order line. Lines that were never placed in a cart skip this through the null
          // check.
          if (currentCart != null && !currentCart.CurrentCartOrderDetails.Any() && !currentCart.PreviousCartOrderDetails.Any())
          {
            db.Carts.Remove(currentCart);
          }
          // Saving inside the loop commits each line's change before the next line's cart check
          // reads the collections.
          db.SaveChanges();
        }

        // This is set in memory only and is persisted by the SaveChanges after the PickComplete
        // loop.
        order.IsVerified = true;
        #region Verify Pick Complete
        // Example for CompletedShort: a line with Quantity 5 and picks of 2 and 2 sums to 4, and 5
        // > 4, so the whole order is flagged short. A line with no picks sums to 0 and is short
        // whenever its Quantity is positive.
        var orderCompleteMsg = new VerifyComplete
        {
          OrderNumber = order.OrderNumber,
          BatchName = order.Batch?.Name,
          CartCompartment = order.CartCompartment?.CompartmentName,
          CartType = order.CartType?.Name,
          PickCompletes = new List<PickComplete>(),
          UserId = me?.UserName ?? "",
          Device = dev.Data.Name,
          HostId = order.ExternalId,
          Host = order.ECommerceShop,
          RecordedLPN = lpn,
          CompletedShort = order.OrderDetails.Any(odetail => odetail.Quantity > odetail.OrderDetailPicks.Sum(odpicks => odpicks.Quantity)),
          CustomField1 = order.CustomField1,
          CustomField2 = order.CustomField2,
          CustomField3 = order.CustomField3,
          CustomField4 = order.CustomField4,
          CustomField5 = order.CustomField5
        };

        // The history row gets its own thread and DataContext, so the request's context can be
        // disposed when the action returns. Any failure is only written to Trace and never changes
        // the response. The log's User is the device's LastUserName, not the userId parameter.
        new Thread(() =>
        {
          try
          {
              using (DataContext db2 = new DataContext(site.ConnectionString))
              {
                var log = new HistoryLog
                {
                  Type = HistoryLogRecordType.VerifyComplete,
                  Device = dev.Data.Name,
                  User = dev.Data.LastUserName,
                  OrderNumber = orderCompleteMsg.OrderNumber,
                  Batch = orderCompleteMsg.BatchName,
                  RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                  CustomField1 = orderCompleteMsg.CustomField1,
                  CustomField2 = orderCompleteMsg.CustomField2,
                  CustomField3 = orderCompleteMsg.CustomField3,
                  CustomField4 = orderCompleteMsg.CustomField4,
                  CustomField5 = orderCompleteMsg.CustomField5.ToString()
                };
                db2.HistoryLogs.Add(log);
                db2.SaveChanges();
              }
          }
          catch (Exception ex)
          {
              System.Diagnostics.Trace.TraceError(ex.ToString());
          }
        }).Start();

        // This runs after the cart shift, so CartLabel comes from PreviousCart. PickedDateTime and
        // UserId take the first pick in enumeration order, and fall back to defaults when a line
        // has no picks.
        foreach (OrderDetail detail in order.OrderDetails)
        {
          var picked = new PickComplete
          {
            LineNumber = detail.LineNumber,
            ItemNumber = detail.ItemMaster.ItemNumber,
            OrderNumber = detail.OrderHeader.OrderNumber,
            PickLocation = detail.PickLocation.Name,
            Quantity = detail.OrderDetailPicks.Sum(p => p.Quantity),
            CartLabel = detail.PreviousCartId.HasValue ? detail.PreviousCart.Label : null,
            HasOverflow = detail.HasOverflow,
            PickedDateTime = detail.OrderDetailPicks.Select(p => p.PickedDateTime).FirstOrDefault(),
            UserId = detail.OrderDetailPicks.Select(p => p.User != null ? p.User.UserName : null).FirstOrDefault(),
            LineNote = detail.Notes,
            HostId = detail.HostId,
            BatchName = detail.OrderHeader.Batch?.Name,
            CartCompartment = detail.OrderHeader.CartCompartment?.CompartmentName,
            CartType = detail.OrderHeader.CartType?.Name,
            UOM = detail.UnitOfMeasure,
            Details = detail.OrderDetailLotSerials.Select(odl => new PickCompleteDetail { LotNumber = odl.LotNumber, DetailQuantity = odl.Quantity, SerialNumber = odl.SerialNumber }).ToList()
          };
          orderCompleteMsg.PickCompletes.Add(picked);
        }
        // IsVerified and the line changes are persisted before the host is told. If the send
        // throws, the order remains verified and the location link is left in place.
        db.SaveChanges();
        HostService.SendOrderVerified(orderCompleteMsg);
        #endregion

        // Unlinks the first location whose OrderHeaderId points at this order; any further matches
        // keep their link.
        var location = db.Locations.FirstOrDefault(l => l.OrderHeaderId == order.Id);
        if (location != null) location.OrderHeaderId = null;
        db.SaveChanges();

        // A fresh verification answers with ErrorCode 2 and ORDER_COMPLETE, while the
        // already-verified case returns JsonResponse.Success.
        return Json(new JsonResponse
        {
          ErrorCode = 2,
          Message = "ORDER_COMPLETE"
        }, JsonRequestBehavior.AllowGet);
      }
    }

    /// <summary>
    /// Pack-one variant. orderId is the numeric primary key, parsed with int.Parse, so a
    /// non-numeric value throws. status follows the inline mapping, and 0 unverifies an already
    /// verified order by moving carts back.
    /// </summary>
    public ActionResult VerifyPackOneOrderComplete(string deviceKey, string macAddr, string orderId, int userId, int status = 2) //PackOne(0=UNVERIFIED,1=INCORRECT,2=VERIFIED)
    {
      using (DataContext db = new DataContext(site.ConnectionString))
      {
        OrderDetailVerifyStatus verifyStatus = (OrderDetailVerifyStatus)status;

        ErrorCheck<Device> dev = VerifyDevice(deviceKey, macAddr);
        if (dev == null || dev.Data == null)
          return Json(JsonResponse.Error("Error verifying device"), JsonRequestBehavior.AllowGet);
        int OrderId = int.Parse(orderId);
        OrderHeader order = db.OrderHeaders.Find(OrderId);
        if (order == null)
          return Json(JsonResponse.Error("Error getting order to verify"));

        // Transitions: verified order with status 1 or 2 is a no-op success, unverified order with
        // 0 is an error. Verified with 0 unverifies, unverified with 1 or 2 verifies.
        if (order.IsVerified && verifyStatus != OrderDetailVerifyStatus.Unverified)
          return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);

        if (!order.IsVerified && verifyStatus == OrderDetailVerifyStatus.Unverified)
          return Json(JsonResponse.Error("Cannot unverify an order that has not been verified."), JsonRequestBehavior.AllowGet);

        var me = db.Users.Find(userId);

        // Ends up holding the label from the last line iterated; it is used only in the history
        // log.
        string cartLabel = "";
        foreach (OrderDetail detail in order.OrderDetails)
        {
          // Incorrect is handled like Verified for cart movement and IsVerified. Only the status
          // text and the reported Status differ.
          if (verifyStatus == OrderDetailVerifyStatus.Verified || verifyStatus == OrderDetailVerifyStatus.Incorrect)
          {
            Cart currentCart = detail.CurrentCart;
            cartLabel = currentCart.Label;

            detail.PreviousCartId = detail.CurrentCartId;
            detail.PreviousCart = currentCart;
            detail.CurrentCartId = null;
          }
          else
          {
            // The unverify path makes PreviousCart current again and clears PreviousCartId.
            Cart previousCart = detail.PreviousCart;
            cartLabel = previousCart.Label;

            detail.CurrentCartId = detail.CurrentCartId;
            detail.CurrentCart = previousCart;
            detail.PreviousCartId = null;
          }
          detail.VerifyStatus = verifyStatus;
          detail.VerifiedUserId = userId;
          db.SaveChanges();
        }

        if (verifyStatus == OrderDetailVerifyStatus.Verified || verifyStatus == OrderDetailVerifyStatus.Incorrect)
        {
          order.IsVerified = true;
        }
        else
        {
          order.IsVerified = false;
        }

        string statusString = "";
        // Status text for the history row; a cast value outside these three cases leaves it empty.
        switch (verifyStatus)
        {
          case OrderDetailVerifyStatus.Unverified:
            statusString = "UNVERIFIED";
            break;
          case OrderDetailVerifyStatus.Incorrect:
            statusString = "INCORRECT";
            break;
          case OrderDetailVerifyStatus.Verified:
            statusString = "VERIFIED";
            break;
        }

        // Item and ItemDescription come from the first order line only, so First throws on an
        // order with no lines. Quantities sum across lines: requested 3 and 2 gives RequestedQty
        // 5, and picks of 3 and 1 give PickedQty 4.
        var orderCompleteMsg = new PackOneComplete
        {
          OrderNumber = order.OrderNumber,
          BatchName = order.Batch?.Name,
          PickCompletes = new List<PickComplete>(),
          UserId = me?.UserName ?? "",
          Device = dev.Data.Name,
          HostId = order.ExternalId,
          Host = order.ECommerceShop,
          RecordedLPN = "",
          Status = status,
          CustomField1 = order.CustomField1,
          CustomField2 = order.CustomField2,
          CustomField3 = order.CustomField3,
          CustomField4 = order.CustomField4,
          CustomField5 = order.CustomField5,
          Item = order.OrderDetails.First().ItemMaster.ItemNumber,
          ItemDescription = order.OrderDetails.First().ItemMaster.ItemDescription,
          RequestedQty = order.OrderDetails.Sum(d => d.Quantity),
          PickedQty = order.OrderDetails.Sum(d => d.OrderDetailPicks.Sum(p => p.Quantity))
        };

        // Same background logging as the verify endpoint. Here PickedQty goes to Qty1,
        // RequestedQty to Qty2, and UOM is always Each.
        new Thread(() =>
        {
          try
          {
              using (DataContext db2 = new DataContext(site.ConnectionString))
              {
                var log = new HistoryLog
                {
                  Type = HistoryLogRecordType.PackOne,
                  Device = dev.Data.Name,
                  User = dev.Data.LastUserName,
                  OrderNumber = orderCompleteMsg.OrderNumber,
                  Batch = orderCompleteMsg.BatchName,
                  CartLabel = cartLabel,
                  UOM = UOM.Each.ToUOMString(),
                  RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                  CustomField1 = orderCompleteMsg.CustomField1,
                  CustomField2 = orderCompleteMsg.CustomField2,
                  CustomField3 = orderCompleteMsg.CustomField3,
                  CustomField4 = orderCompleteMsg.CustomField4,
                  CustomField5 = orderCompleteMsg.CustomField5.ToString(),
                  ItemNumber = orderCompleteMsg.Item,
                  ItemDescription = orderCompleteMsg.ItemDescription,
                  Qty1 = orderCompleteMsg.PickedQty.ToString(),
                  Qty2 = orderCompleteMsg.RequestedQty.ToString(),
                  Status = statusString
                };
                db2.HistoryLogs.Add(log);
                db2.SaveChanges();
              }
          }
          catch (Exception ex)
          {
              System.Diagnostics.Trace.TraceError(ex.ToString());
          }
        }).Start();


        foreach (OrderDetail detail in order.OrderDetails)
        {
          // After an unverify PreviousCartId is null, so every entry's CartLabel is null; after
          // verify it is the cart just moved.
          var picked = new PickComplete
          {
            LineNumber = detail.LineNumber,
            ItemNumber = detail.ItemMaster.ItemNumber,
            OrderNumber = detail.OrderHeader.OrderNumber,
            PickLocation = detail.PickLocation.Name,
            Quantity = detail.OrderDetailPicks.Sum(p => p.Quantity),
            CartLabel = detail.PreviousCartId.HasValue ? detail.PreviousCart.Label : null,
            HasOverflow = detail.HasOverflow,
            PickedDateTime = detail.OrderDetailPicks.Select(p => p.PickedDateTime).FirstOrDefault(),
            UserId = detail.OrderDetailPicks.Select(p => p.User != null ? p.User.UserName : null).FirstOrDefault(),
            LineNote = detail.Notes,
            HostId = detail.HostId,
            BatchName = detail.OrderHeader.Batch?.Name,
            CartCompartment = detail.OrderHeader.CartCompartment?.CompartmentName,
            CartType = detail.OrderHeader.CartType?.Name,
            UOM = detail.UnitOfMeasure,
            Details = detail.OrderDetailLotSerials.Select(odl => new PickCompleteDetail { LotNumber = odl.LotNumber, DetailQuantity = odl.Quantity, SerialNumber = odl.SerialNumber }).ToList()
          };
          orderCompleteMsg.PickCompletes.Add(picked);
        }
        db.SaveChanges();
        HostService.SendPackOneComplete(orderCompleteMsg);
        // Saves again after the host call; unlike VerifyOrderComplete, no location is unlinked
        // here.
        db.SaveChanges();

        return Json(new JsonResponse
        {
          ErrorCode = 2,
          Message = "ORDER_COMPLETE"
        }, JsonRequestBehavior.AllowGet);
      }
    }

    #endregion //End of Verify Methods
  }
}

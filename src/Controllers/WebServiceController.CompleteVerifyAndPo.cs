/*
 * Handles two device-facing requests: recording verification results for order lines, and listing
 * open purchase orders with quantity totals. CompleteVerify detaches each verified line from its
 * cart and updates its verify status and verifier. It tidies the cart, then re-reads the order's
 * lines to decide whether the whole order is verified. In that case it sends a completion message
 * to the host and writes a history entry on a background thread. GetPoHeaders filters purchase
 * orders for the calling device and summarises each one, using the two each-count helpers to turn
 * case quantities into single units.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using LogicNP.CryptoLicensing;
using Microsoft.AspNet.Identity;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using WebGrease.Css.Extensions;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Entries are processed in list order and saved one by one. If a later entry has an
        /// unknown OrderDetailId or fails the different-user rule, the method returns an error, but
        /// the entries before it are already saved.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public ActionResult CompleteVerify(string deviceKey, string macAddr, List<SmVerifyComplete> verifyCompleteList)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
               
                // Becomes true once any processed line leaves its order with no Unverified lines,
                // and stays true for the rest of the list, so the response reports completion if
                // any order in the batch finished.
                bool orderComplete = false;
                bool enforceDifferentUser = false;

                var errorCheck = VerifyDevice(deviceKey, macAddr);

                if (errorCheck.HasError)
                {
                    return Json(JsonResponse.Error(errorCheck.ErrorMessage));
                }

                // The settings are read from the request items; when none are present, the
                // different-user rule stays off.
                var appSetting = (AppSettings)HttpContext.Items["settings"];

                if(appSetting != null)
                {
                    enforceDifferentUser = appSetting.ForceDifferentVerifyUser;
                }
               

                foreach (var verifyComplete in verifyCompleteList)
                {

                    var ord = db.OrderDetails
                        .Include(od => od.OrderHeader)
                        .FirstOrDefault(od => od.Id == verifyComplete.OrderDetailId);

                    if (ord == null)
                    {
                        return Json(JsonResponse.Error("Invalid OrderDetailId"));
                    }

                    // Only the first pick record is compared, so on a line picked by several users
                    // only that first picker is barred from verifying it.
                    var opdPicks = ord.OrderDetailPicks.FirstOrDefault();

                    if (enforceDifferentUser && opdPicks!= null && opdPicks.UserId == verifyComplete.UserId)
                    {
                        return Json(JsonResponse.Error("A different user must verify this line"));
                    }

                    // The cart id is captured before CurrentCartId is cleared, because the staging
                    // check below needs the cart the line was on.
                    var cartId = (int?)0;
                    var cart = ord.CurrentCart;

                    ord.PreviousCartId = ord.CurrentCartId;
                    cartId = ord.CurrentCartId;
                    ord.PreviousCart = cart;
                    ord.CurrentCartId = null;   // Force no cart since putting away.  They have to select a cart again when they pick the line.

                    // The incoming status is cast straight to the enum. Going back to Unverified
                    // also clears the verifier, so a verifier is only kept alongside a
                    // non-Unverified status.
                    ord.VerifyStatus = (OrderDetailVerifyStatus)verifyComplete.Status;

                    if (ord.VerifyStatus == OrderDetailVerifyStatus.Unverified)
                    {
                        ord.VerifiedUserId = null;
                    }
                    else
                    {
                        ord.VerifiedUserId = verifyComplete.UserId;
                    }

                    var user = db.Users.Find(verifyComplete.UserId);

                    if (cart != null)
                    {
                        // The cart is deleted only when neither its current nor its previous line
                        // collections hold anything as loaded here.
                        if (!cart.CurrentCartOrderDetails.Any() && !cart.PreviousCartOrderDetails.Any())
                        {
                            // Check if any other items are associated with this cart, if not remove it
                            db.Carts.Remove(cart);
                        }
                    }

                    // Changes are saved before the cart is looked up again by id, so the lookup
                    // sees this line's cart reassignment.
                    db.SaveChanges();

                    // Check for any cart levels that no longer have any orders.
                    if (cartId != null && cartId > 0)
                    {
                        var cartDb = db.Carts.Find(cartId);

                        // A cart with no current lines is no longer staged anywhere, so its
                        // staging location is blanked.
                        if (!cartDb.CurrentCartOrderDetails.Any()) // We already removed any and no lines to the cart so we know it is empty.
                        {
                            cartDb.StagingLocation = "";
                        }
                    }

                    db.SaveChanges();

                    // The order's lines are re-queried after the saves, so they include the status
                    // just written for this line.
                    var details = db.OrderDetails.Where(od => od.OrderHeaderId == ord.OrderHeaderId).ToList();

                    var order = db.OrderHeaders.Find(ord.OrderHeaderId);

                    // If we are in here and we are marked as verified after a PutAway then something is wrong, there are lines without that are verified still left.
                    if (order.IsVerified)
                    {

                        // An order already flagged verified is reset when a line has gone back to
                        // Unverified, so it can complete again later.
                        if (details.Any(d => d.VerifyStatus == OrderDetailVerifyStatus.Unverified))
                        {
                            order.IsVerified = false;
                            db.SaveChanges();

                        }
                    }

                    // Check to see if the order is complete
                    if (details.Any())
                    {

                        // Completion needs every line to be Verified, and the header must not
                        // already be flagged; the flag set further down stops a second message for
                        // the same order later in the batch. Example: lines Verified, Verified,
                        // Unverified send nothing, and verifying the third line sends the message.
                        if (details.All(od => od.VerifyStatus == OrderDetailVerifyStatus.Verified) && !ord.OrderHeader.IsVerified)
                        {
                            var oh = db.OrderHeaders.Find(ord.OrderHeaderId);

                            // Send order complete message to CT
                            var orderCompleteMsg = new VerifyComplete
                            {
                                OrderNumber = oh.OrderNumber,
                                BatchName = oh.Batch != null ? oh.Batch.Name : null,
                                CartCompartment = oh.CartCompartment != null ? oh.CartCompartment.CompartmentName : null,
                                CartType = oh.CartType != null ? oh.CartType.Name : null,
                                PickCompletes = new List<PickComplete>(),
                                UserId = user != null ? user.UserName : "",
                                Device = errorCheck.Data.Name,
                                HostId = oh.ExternalId,
                                Host = oh.ECommerceShop,
                                CompletedShort = oh.OrderDetails.Any(odetail => odetail.Quantity > odetail.OrderDetailPicks.Sum(odpicks => odpicks.Quantity)),
                                CustomField1 = order.CustomField1,
                                CustomField2 = order.CustomField2,
                                CustomField3 = order.CustomField3,
                                CustomField4 = order.CustomField4,
                                CustomField5 = order.CustomField5
                            };

                            // Add a Log Entry for VerifyComplete
                            new Thread(() =>
                            {
                                // The log entry is written on a separate thread with its own
                                // DataContext, and any exception there is caught and dropped, so
                                // logging never changes the response. Its user is the device's
                                // last user name, not the verifying user.
                                try
                                {
                                using (var db1 = new DataContext(site.ConnectionString))
                                {
                                    var logEntry = new HistoryLog
                                    {
                                        Type = HistoryLogRecordType.VerifyComplete,
                                        Device = errorCheck.Data.Name,
                                        User = errorCheck.Data.LastUserName,
                                        OrderNumber = orderCompleteMsg.OrderNumber,
                                        Batch = orderCompleteMsg.BatchName,
                                        RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                        CustomField1 = orderCompleteMsg.CustomField1,
                                        CustomField2 = orderCompleteMsg.CustomField2,
                                        CustomField3 = order.CustomField3,
                                        CustomField4 = order.CustomField4,
                                        CustomField5 = order.CustomField5.ToString(),
                                        Attributes = order.ExternalId
                                    };


                                    db1.HistoryLogs.Add(logEntry);
                                    db1.SaveChanges();
                                }
                                }
                                catch (Exception)
                                {
                                }
                            }).Start();


                            // loop through each detail to generate message content
                            foreach (var detail in oh.OrderDetails)
                            {
                                // Built once per order line. Quantity is the sum of all its picks,
                                // while the pick time and user come from the first pick only. The
                                // cart label uses the previous cart, which CompleteVerify filled
                                // in when it detached the line from its cart.
                                var pc = new PickComplete
                                {
                                    LineNumber = detail.LineNumber,
                                    ItemNumber = detail.ItemMaster.ItemNumber,
                                    OrderNumber = detail.OrderHeader.OrderNumber,
                                    PickLocation = detail.PickLocation.Name,
                                    Quantity = detail.OrderDetailPicks.Sum(p => p.Quantity),
                                    CartLabel = detail.PreviousCartId != null ? detail.PreviousCart.Label : null,
                                    HasOverflow = detail.HasOverflow,
                                    PickedDateTime = detail.OrderDetailPicks.Select(p => p.PickedDateTime).FirstOrDefault(),
                                    UserId = detail.OrderDetailPicks.Select(p => p.User != null ? p.User.UserName : null).FirstOrDefault(),
                                    LineNote = detail.Notes,
                                    HostId = detail.HostId,
                                    BatchName = detail.OrderHeader.Batch != null ? detail.OrderHeader.Batch.Name : null,
                                    CartCompartment = detail.OrderHeader.CartCompartment != null ? detail.OrderHeader.CartCompartment.CompartmentName : null,
                                    CartType = detail.OrderHeader.CartType != null ? detail.OrderHeader.CartType.Name : null,
                                    UOM = detail.UnitOfMeasure,
                                    Details = detail.OrderDetailLotSerials.Select(odl => new PickCompleteDetail
                                    {
                                        LotNumber = odl.LotNumber,
                                        DetailQuantity = odl.Quantity,
                                        SerialNumber = odl.SerialNumber
                                    }).ToList()
                                };

                                orderCompleteMsg.PickCompletes.Add(pc);
                            }

                            // Send the order complete message to any connected clients.
                            db.SaveChanges();


                            // The message goes to the host only after the pending changes are
                            // saved.
                            HostService.SendOrderVerified(orderCompleteMsg);


                            // This flag is saved by the SaveChanges at the end of the iteration.
                            ord.OrderHeader.IsVerified = true;
                        }

                    }

                    // Check the Pick Orders to see which orders are complete
                    if (details.Any())
                    {
                        // This check is looser than the completion message: any status other than
                        // Unverified counts. The order's location is released whenever this holds,
                        // even if no completion message was sent.
                        if (details.All(od => od.VerifyStatus != OrderDetailVerifyStatus.Unverified))
                        {
                            var location = db.Locations.FirstOrDefault(l => l.OrderHeaderId == ord.OrderHeader.Id);
                            if (location != null)
                            {
                                location.OrderHeaderId = null;
                            }

                            orderComplete = true;
                        }
                    }

                    db.SaveChanges();
                }

                if (orderComplete)
                {
                    // ErrorCode 2 with ORDER_COMPLETE tells the device an order finished, apart
                    // from the plain success result.
                    return Json(new JsonResponse
                    {
                        ErrorCode = 2,
                        Message = "ORDER_COMPLETE"
                    });
                }

                return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);
            }
        }





        /// <summary>
        /// Returns purchase orders that are not Complete and are unlocked or locked to the calling
        /// device. An empty scan matches every such order; otherwise the scan must equal the PO
        /// number or the bill of lading number.
        /// </summary>
        public ActionResult GetPoHeaders(string deviceKey, string macAddr, int userId, string scan)
        {

            try
            {
                var errorCheck = VerifyDevice(deviceKey, macAddr);

                if (errorCheck.HasError)
                {
                    return Json(JsonResponse.Error(errorCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
                }

                var dev = errorCheck.Data;

                // The include path brings each order's details and their receipts in with the
                // headers.
                var poHeaders = Db.PoHeaders.Include("PoDetails.PoDetailReceipts")
                    .Where(h => h.Status != PoHeaderStatus.Complete &&
                                (h.PoNumber == scan || h.BolNumber == scan || string.IsNullOrEmpty(scan)) &&
                                (h.DeviceId == null || h.DeviceId == dev.Id)).OrderBy(h => h.PoNumber).ToList() ;

                var returnData = new List<SmPoHeader>();
                foreach (var po in poHeaders)
                {
                    // A failure while summarising one purchase order leaves that order out of the
                    // list instead of failing the whole request.
                    try
                    {
                        // Each detail adds 1 to SortIndex when its own received total reaches the
                        // expected total of the whole PO. Example: expected 10 and 5 (total 15)
                        // with receipts 15 and 0 gives SortIndex 1.
                        returnData.Add(new SmPoHeader()
                        {
                            PoHeaderId = po.Id,
                            PoNumber = po.PoNumber,
                            BolNumber = po.BolNumber,
                            VendorName = po.VendorId != null ? po.Vendor.VendorName : null,
                            LineCount = po.PoDetails.Count,
                            TotalBackOrderedQuantity = po.PoDetails.Sum(pod => pod.ItemMaster == null ? 0 : pod.ItemMaster.BackOrderedQuantity ?? 0),
                            TotalExpectedQuantity = EachCountPoDetails(po.PoDetails),
                            TotalReceivedQuantity = EachCountPoReceipts(po.PoDetails),
                            LockedByDevice = po.DeviceId != null ? po.Device.DeviceKey : null,
                            SortIndex = po.PoDetails.Sum(pod => (pod.PoDetailReceipts != null ? pod.PoDetailReceipts.Sum(podr => podr.ReceivedQuantity) : 0) >= po.PoDetails.Sum(podl => podl.ExpectedQuantity) ? 1 : 0)
                        });
                    }
                    catch (Exception)
                    {
                    }

                }


                // Sorting runs ascending on SortIndex, then on total back-ordered quantity, then
                // on PO number, so orders with fewer such fully received lines come first.
                var po1 = returnData.AsQueryable().OrderBy(po => po.SortIndex).ThenBy(po => po.TotalBackOrderedQuantity).ThenBy(po => po.PoNumber);

                // When no orders match, or every order was skipped, the result is an error instead
                // of an empty list.
                if (!po1.Any())
                {
                    return Json(JsonResponse.Error("No Purchase Orders found"), JsonRequestBehavior.AllowGet);
                }

                return Json(po1.ToList(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception)
            {
                // The bare throw rethrows with the original stack trace; the catch has no other
                // effect.
                throw;
            }
        }

        /// <summary>
        /// Each lines add their expected quantity, and Case lines add expected quantity times the
        /// item's case quantity. Example: 4 each plus 2 cases of 12 gives 28. Case lines whose item
        /// has no case quantity, and lines in any other unit, add nothing.
        /// </summary>
        private int EachCountPoDetails(IEnumerable<PoDetail> poDetails)
        {
            var eachCount = poDetails.Where(d => d.UOM == UOM.Each).Sum(d => d.ExpectedQuantity);
            foreach (var poDetail in poDetails.Where(d => d.UOM == UOM.Case))
            {
                if (poDetail.ItemMaster.CaseQuantity.HasValue)
                {
                    eachCount = eachCount + (poDetail.ExpectedQuantity * poDetail.ItemMaster.CaseQuantity.Value);
                }
            }

            return eachCount;
        }

        /// <summary>
        /// Receipts are counted by their own unit, not the unit on their PO line, and case receipts
        /// use the case quantity of their line's item. Example: 3 each plus 1 case of 6 gives 9.
        /// Details with a null receipt collection are skipped.
        /// </summary>
        private int EachCountPoReceipts(IEnumerable<PoDetail> poDetails)
        {
            var receipts = poDetails.Where(d => d.PoDetailReceipts != null).SelectMany(d => d.PoDetailReceipts).ToList();
            var eachCount = receipts.Where(r => r.UOM == UOM.Each).Sum(r => r.ReceivedQuantity);
            foreach (var receipt in receipts.Where(r => r.UOM == UOM.Case))
            {
                if (receipt.PoDetail.ItemMaster.CaseQuantity.HasValue)
                {
                    eachCount = eachCount + (receipt.ReceivedQuantity * receipt.PoDetail.ItemMaster.CaseQuantity.Value);
                }
            }

            return eachCount;
        }
    }
}

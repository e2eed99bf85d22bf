/*
 * Serves handheld device requests for a pack-one workflow. One action loads the orders on a
 * scanned cart and returns them as a sorted JSON list, using GetChaosItemAliases and
 * GetChaosOrderNotes for per-order fields. Three other actions roll an order back: clear its
 * verification, take it off its cart, or take it off both cart and batch. Each action opens its
 * own DataContext from site.ConnectionString, and the three state-changing ones check the device
 * with VerifyDevice and report success with ErrorCode 2 and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using Newtonsoft.Json;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;
using TabletDirector.LocalServices;
using System.Threading;
using System.Web.Helpers;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Upper-cases both sides to match the scanned text against cart labels without regard to
        /// case. Checks run in a fixed order, and the first failure returns its error: no matching
        /// cart, no orders on the cart, any order lacking ChaosVerify, and the first order's batch
        /// missing or not Closed.
        /// </summary>
        public ActionResult GetChaosOrdersByCart(string deviceKey, string macAddr, string scan)
        {
            // Setup the connection
            using (var dbContext = new DataContext(site.ConnectionString))
            {
                // Find the cart
                var cart = dbContext.Carts.FirstOrDefault(c => c.Label.ToUpper() == scan.ToUpper());
                if (cart == null)
                {
                    return Json(JsonResponse.Error("Cart not found."), JsonRequestBehavior.AllowGet);
                }

                // Yields one entry per order detail, so an order with several details appears more
                // than once; the context returns the same tracked instance for each, which is why
                // Distinct below collapses them to one ChaosOrder per order.
                var orders = cart.CurrentCartOrderDetails.Select(d => d.OrderHeader).ToList();

                // Make sure some orders are on the cart
                if (orders.Count == 0)
                {
                    return Json(JsonResponse.Error("No orders on cart."), JsonRequestBehavior.AllowGet);
                }

                // Make sure all the orders are pack ones
                if (!orders.All(o => o.ChaosVerify))
                {
                    return Json(JsonResponse.Error("Not Pack One Orders."), JsonRequestBehavior.AllowGet);
                }

                // Make sure the order is closed in the batch
                var firstOrder = orders.First();
                // Only the first order's batch is inspected; the other orders' batches are not
                // checked here.
                if (firstOrder.Batch == null || firstOrder.Batch.Status != BatchStatus.Closed)
                {
                    return Json(JsonResponse.Error("All orders on the batch need to be picked complete before Pack One is allowed."), JsonRequestBehavior.AllowGet);
                }

                // Chaos wants the list in this format
                var chaosOrderHeader = new ChaosOrderHeader();

                // Custom Fields
                var fields = dbContext.CustomFieldLabels.Where(c => (int) c.FieldType == (int) CustomFieldType.OrderHeader).ToList();

                // Start the list of orders
                var chaosOrderHeaders = orders.Distinct().Select(o => new ChaosOrder
                {
                    OrderId = o.Id,
                    OrderNumber = o.OrderNumber,
                    Qty = o.OrderDetails.Sum(d => d.OrderDetailPicks.Distinct().Sum(p => p.Quantity)),
                    RequestedQty = o.OrderDetails.Sum(d => d.Quantity),
                    BolNumber = o.BOLNumber,
                    CustomerName = o.CustomerName,
                    CustomField1 = o.CustomField1,
                    CustomField2 = o.CustomField2,
                    CustomField3 = o.CustomField3,
                    CustomField4 = o.CustomField4,
                    CustomField5 = o.CustomField5,
                    CustomFieldLabel1 = fields.FirstOrDefault(f => f.Field == 1) == null ? "Custom Field 1" : fields.FirstOrDefault(f => f.Field == 1).DisplayName,
                    CustomFieldLabel2 = fields.FirstOrDefault(f => f.Field == 2) == null ? "Custom Field 2" : fields.FirstOrDefault(f => f.Field == 2).DisplayName,
                    CustomFieldLabel3 = fields.FirstOrDefault(f => f.Field == 3) == null ? "Custom Field 3" : fields.FirstOrDefault(f => f.Field == 3).DisplayName,
                    CustomFieldLabel4 = fields.FirstOrDefault(f => f.Field == 4) == null ? "Custom Field 4" : fields.FirstOrDefault(f => f.Field == 4).DisplayName,
                    CustomFieldLabel5 = fields.FirstOrDefault(f => f.Field == 5) == null ? "Custom Field 5" : fields.FirstOrDefault(f => f.Field == 5).DisplayName,
                    ProNumber = o.ProNumber,
                    ShipMethod = o.ShipMethod,
                    OrderNumberBarcode = GetBarcode(o),
                    StopNumber = o.StopNumber,
                    Sequence = o.Sequence,
                    UOM = UOM.Each.ToUOMString(),
                    ItemNumber = o.OrderDetails.First().ItemMaster.ItemNumber,
                    ItemDescription = o.OrderDetails.First().ItemMaster.ItemDescription,
                    ItemAliases = GetChaosItemAliases(o.OrderDetails.First().ItemMaster),
                    ItemImageUrl = o.OrderDetails.First().ItemMaster.ImageUrl,
                    OrderNotes = GetChaosOrderNotes(o)
                }).OrderBy(o => o.Qty < o.RequestedQty).ThenBy(o => o.ItemNumber).ThenBy(o => o.Qty).ToList();
                // The list is built from the first detail's item for item fields, and falls back
                // to "Custom Field N" where no label row exists. It is sorted on Qty <
                // RequestedQty first, and false sorts before true, so fully picked orders come
                // before short ones, then by item number and picked quantity. Example: an order
                // picked 2 of 2 for item Z is listed before one picked 1 of 3 for item A.
                chaosOrderHeader.Orders = chaosOrderHeaders;
                // Counts distinct orders, not order details.
                chaosOrderHeader.Total = chaosOrderHeaders.Count;

                // Return the order list in JSON format
                return Content(JsonConvert.SerializeObject(chaosOrderHeader), "application/json");
            }
        }

        /// <summary>
        /// Builds one entry per alias in item.ItemAliases order, taking the description from the
        /// metadata row whose ItemAliasId matches the alias and using an empty string when none
        /// does; an item without aliases gives an empty list.
        /// </summary>
        private List<ChaosItemAlias> GetChaosItemAliases(ItemMaster item)
        {
            // Chaos orders for pick one wants this kind of format
            var chaosItemAliases = new List<ChaosItemAlias>();
            foreach (var alias in item.ItemAliases)
            {
                var chaosItemAlias = new ChaosItemAlias();
                chaosItemAlias.Alias = alias.Value;
                var metaFormat = item.ItemMetadataList.FirstOrDefault(d => d.ItemAliasId == alias.Id);
                if (metaFormat != null)
                {
                    chaosItemAlias.AliasDescription = metaFormat.Description;
                }
                else
                {
                    chaosItemAlias.AliasDescription = "";
                }
                chaosItemAliases.Add(chaosItemAlias);
            }
            return chaosItemAliases;
        }

        private string GetChaosOrderNotes(OrderHeader order)
        {
            // A null header note becomes a single space, and a space and CRLF always follow, so
            // the detail notes start on a new line.
            var notes = (order.Notes != null ? order.Notes : " ") + " " + "\r\n";
            // Detail notes that are null or empty are skipped. Example: header "Fragile" with
            // detail notes "A", null, "B" gives "Fragile \r\nA\r\nB".
            var detailNotes = string.Join("\r\n", order.OrderDetails.Where(d => !String.IsNullOrEmpty(d.Notes)).Select(d => d.Notes));
            return notes + detailNotes;
        }

        /// <summary>
        /// Reverses verification of one order: the header loses IsVerified and every detail goes
        /// back to the cart it was on before, with verify status and verifying user cleared.
        /// int.Parse throws on non-numeric text, and an id with no row leaves order null before the
        /// next line uses it.
        /// </summary>
        public ActionResult UnVerifyOrder(string deviceKey, string macAddr, string orderId, int userId)
        {
            var deviceCheck = VerifyDevice(deviceKey, macAddr);
            if (deviceCheck.HasError)
                return Json(JsonResponse.Error(deviceCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
            // Setup the connection
            using (var dbContext = new DataContext(site.ConnectionString))
            {
                // Find the order
                var order = dbContext.OrderHeaders.Find(int.Parse(orderId));
                order.IsVerified = false;

                // Unpack the items on the previous cart
                foreach (var orderDetail in order.OrderDetails)
                {
                    // Must copy PreviousCartId before clearing it; swapping these two lines would
                    // leave CurrentCartId null.
                    orderDetail.CurrentCartId = orderDetail.PreviousCartId;
                    orderDetail.PreviousCartId = null;
                    orderDetail.VerifyStatus = OrderDetailVerifyStatus.Unverified;
                    orderDetail.VerifiedUserId = null;
                }
                dbContext.SaveChanges();
                // ErrorCode 2 is the code these actions use for a successful change.
                return Json(new JsonResponse
                {
                    ErrorCode = 2,
                    Message = "Unverified",
                }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Detaches the order's details from their current cart only; PreviousCartId, verify status
        /// and batch membership are left as they are.
        /// </summary>
        public ActionResult RemoveOrderFromCart(string deviceKey, string macAddr, string orderId, int userId)
        {
            var deviceCheck = VerifyDevice(deviceKey, macAddr);
            if (deviceCheck.HasError)
                return Json(JsonResponse.Error(deviceCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
            // Setup the connection
            using (var dbContext = new DataContext(site.ConnectionString))
            {
                // Find the order
                var order = dbContext.OrderHeaders.Find(int.Parse(orderId));

                // Unpack the items on the cart
                foreach (var orderDetail in order.OrderDetails)
                {
                    orderDetail.CurrentCartId = null;
                }
                dbContext.SaveChanges();
                return Json(new JsonResponse
                {
                    ErrorCode = 2,
                    Message = "Removed From Cart",
                }, JsonRequestBehavior.AllowGet);
            }
        }

        public ActionResult RemoveOrderFromBatchAndCart(string deviceKey, string macAddr, string orderId, int userId)
        {
            // Setup the connection
            using (var dbContext = new DataContext(site.ConnectionString))
            {
                // The device name and last user are read here so the history thread below can use
                // them without this request.
                var deviceCheck = VerifyDevice(deviceKey, macAddr);
                if (deviceCheck.HasError)
                    return Json(JsonResponse.Error(deviceCheck.ErrorMessage), JsonRequestBehavior.AllowGet);
                var device = deviceCheck.Data.Name;
                var user = deviceCheck.Data.LastUserName;

                var id = int.Parse(orderId);
                // Batch is loaded eagerly so the history thread can read order.Batch without going
                // back through dbContext, which may already be disposed when the thread runs.
                // First throws when no order has this id.
                var order = dbContext.OrderHeaders.Include(o => o.Batch).First(o => o.Id == id);

                // Unpack the items on the cart
                foreach (var orderDetail in order.OrderDetails)
                {
                    orderDetail.CurrentCartId = null;
                }
                // The cart change is saved before the order leaves its batch, so it persists even
                // if the batch removal fails.
                dbContext.SaveChanges();

                // The history entry is written on a separate thread with its own DataContext,
                // because the request's context ends with its using block. The timestamp fields
                // each call ConvertToTimeZone on their own, and a null CustomField5 is logged as
                // an empty string.
                var thread = new Thread(() =>
                {
                    try
                    {
                    using (var dbContext2 = new DataContext(site.ConnectionString))
                    {
                        dbContext2.HistoryLogs.Add(new HistoryLog
                        {
                            OrderNumber = order.OrderNumber,
                            Batch = order.Batch?.Name,
                            Type = HistoryLogRecordType.PackOne,
                            Device = device,
                            User = user,
                            Status = "REMOVED FROM BATCH",
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            CustomField1 = order.CustomField1,
                            CustomField2 = order.CustomField2,
                            CustomField3 = order.CustomField3,
                            CustomField4 = order.CustomField4,
                            CustomField5 = order.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone(order.CustomField5.Value, Settings).ToString()
                        });
                        dbContext2.SaveChanges();
                    }
                    }
                    catch (Exception)
                    {
                        // History logging is best-effort and must not end the process
                    }
                });
                
                // RemoveFromBatch receives only the id, while the history entry reads the order
                // object loaded above. The thread starts only after this call returns, so an
                // exception here means no history entry is written.
                OrderService.RemoveFromBatch(order.Id);
                thread.Start();

            }
            // Returns without waiting for the history thread to finish.
            return Json(new JsonResponse
            {
                ErrorCode = 2,
                Message = "Removed From Cart And Batch",
            }, JsonRequestBehavior.AllowGet);
        }
    }
}

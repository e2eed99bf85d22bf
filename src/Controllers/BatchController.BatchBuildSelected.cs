/*
 * Turns selected or filtered orders into batches and applies bulk actions to existing batches.
 * BatchBuildFiltered collects the ids of matching orders and hands them to BatchBuildSelected.
 * That method checks area, the pack-one single-item rule and cart compartments, then calls
 * BatchService.AssignToBatch. SaveSelected runs SaveBatch once per batch id, and SaveBatch chooses
 * its work from an action string. Most SaveBatch actions refuse to touch a batch while any of its
 * order lines is PickActive. BatchManager fills the ViewBag for the batch manager view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using EntityFramework.Extensions;
using LogicNP.CryptoLicensing;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.Hubs;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ViewModels;
using TabletDirector.Services;


namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        #region Actions

        public ActionResult BatchBuildSelected(List<int> orderHeaderIds, int? deviceId, bool packOne = false)
        {
            // An empty selection redirects back to the build page, while the later validation
            // failures return JSON messages instead.
            if (orderHeaderIds == null || !orderHeaderIds.Any())
            {
                return RedirectToAction("BatchBuild",
                    new { message = "No Batches were created.  Nothing was selected" });
            }

            // The first selected order is the reference: its area, and its cart type unless
            // packOne is set, are what the whole selection is checked against.
            var firstOrder = Db.OrderHeaders.Find(orderHeaderIds.First());
            CartType cartType = null;
            if (packOne)
            {
                cartType = Db.CartTypes.FirstOrDefault(c => c.Name == "PackOne");
                if (cartType == null)
                {
                    return Json(new { message = "No Batches were created. There is no PackOne cart type." }, JsonRequestBehavior.AllowGet);
                }
                // AssignCartTypeSelected takes string ids, so the int ids are converted before the
                // PackOne cart type is applied to every selected order.
                AssignCartTypeSelected(orderHeaderIds.Select(o => o.ToString()).ToList(), cartType.Id);
            }
            else
            {
                // Outside pack-one mode, only the first order's cart type decides the compartment
                // check below; the other orders' cart types are not compared.
                cartType = firstOrder.CartType;
            }

            var area = firstOrder.AreaId;

            // The selected orders are loaded in one query; an id with no matching row simply does
            // not appear in the list.
            var orders = Db.OrderHeaders.Where(o => orderHeaderIds.Contains(o.Id)).ToList();

            // Every loaded order must share the first order's area, or nothing is batched.
            if (orders.Any(o => o.AreaId != area))
            {
                return
                    Json(new { message = "No Batches were created. Orders not all in same area." },
                        JsonRequestBehavior.AllowGet);
            }

            if (packOne)
            {
                // Counts distinct items per order: an order with two lines of item A passes, an
                // order with lines for items A and B fails, and an order with no lines counts 0
                // and passes.
                if (
                    orders.Any(
                        o => o.OrderDetails.Select(d => d.ItemMaster.Id).Distinct().Count() > 1))
                {
                    return
                        Json(
                            new
                            {
                                message = "No Batches were created. Not all orders are only single item."
                            }, JsonRequestBehavior.AllowGet);
                }
            }

            // Only the number of compartments matters here; a cart type with none cannot hold a
            // batch.
            var compartments = cartType.CartCompartments.OrderBy(cc => cc.Sequence).ToList();

            if (compartments.Count == 0)
            {
                return
                    Json(
                        new
                        {
                            message =
                                string.Format("No Batches were created. There are no compartments for Type: {0}",
                                    cartType.Name)
                        }, JsonRequestBehavior.AllowGet);
            }

            // The original id list and mode go to the service, and the number of new batches it
            // returns is reported back.
            int newBatches = BatchService.AssignToBatch(orderHeaderIds, deviceId, packOne);

            return Json(new { message = String.Format("{0} Batches created", newBatches) }, JsonRequestBehavior.AllowGet);
        }

        public ActionResult BatchBuildFiltered(int? deviceId,
            string sidx = "Sequence",
            string sord = "ASC",
            int? cartType = null,
            string orderNumber = null,
            List<string> zone = null,
            List<string> customer = null,
            List<string> shipMethod = null,
            List<string> country = null,
            decimal? minLines = null,
            decimal? maxLines = null,
            decimal? minCube = null,
            decimal? maxCube = null
            )
        {
            // ToList runs the filter query once, so the Any and Select below reuse the same
            // results.
            IEnumerable<ViewBatchBuild> result = GetBatchBuildOrders(sidx, sord, cartType, orderNumber, zone, customer,
                shipMethod, country, minLines, maxLines, minCube, maxCube).ToList();

            if (!result.Any())
            {
                return RedirectToAction("BatchBuild", new { message = "No Batches were created.  No orders were found" });
            }

            List<int> ids = result.Select(v => v.OrderHeaderId).ToList();

            // packOne is left at its default of false, so filtered builds never use the PackOne
            // cart type; whatever BatchBuildSelected returns, JSON or redirect, is passed straight
            // back.
            return BatchBuildSelected(ids, deviceId);
        }

        public ActionResult UnassignCartType(List<int> orderHeaderIds)
        {
            // A null list becomes empty, so the query matches no rows and the message reports 0
            // orders.
            if (orderHeaderIds == null)
            {
                orderHeaderIds = new List<int>();
            }
            // The EntityFramework.Extensions Update runs as one bulk UPDATE in the database and
            // returns the number of affected rows, without loading the orders.
            var count =
                Db.OrderHeaders.Where(oh => orderHeaderIds.Contains(oh.Id))
                    .Update(oh => new OrderHeader {CartTypeId = null});

            Db.SaveChanges();

            return RedirectToAction("BatchBuild",
                new {message = "Unassigned " + count + " orders from cart type."});
        }

        public ActionResult SaveSelected(int[] batchId, string actionMethod, int? device, int? sequence, string note)
        {
            // An empty or missing selection is answered with a serialized error object rather than
            // a redirect.
            if (batchId == null || batchId.Length == 0)
            {
                ErrorCheck error = ErrorCheck.Error("No batches selected");
                return Content(JsonConvert.SerializeObject(error), "application/json");
            }

            List<ErrorCheck> errors = new List<ErrorCheck>();

            // Each batch is handled on its own: a failure is recorded and the loop continues, so
            // earlier and later successes still stand.
            foreach (var id in batchId)
            {
                var result = SaveBatch(actionMethod, device, sequence, id, note);
                if (result.HasError)
                {
                    errors.Add(result);
                }
            }

            if (errors.Count > 0)
            {
                var temp = errors.Select(e => e.ErrorMessage);
                // All failure messages are joined with CRLF into one text shown to the user.
                var message = String.Join("\r\n", temp.ToArray());
                return Content(JsonConvert.SerializeObject(new { err = message, hasError = true }),
                    "application/json");
            }

            // Only when every batch succeeded does the caller get a redirect instead of JSON.
            return RedirectToAction("BatchManager");
        }

        public ErrorCheck SaveBatch(string actionMethod, int? deviceId, int? sequence, int batchId, string note)
        {
            // An action string that matches no case does nothing and still returns Success.
            switch (actionMethod)
            {
                // Case conversion, sequence, note, complete and delete run without the PickActive
                // check that the other actions make.
                case "caseconvert":
                    BatchCaseConvert(batchId);
                    break;
                case "allocate":
                    var check = Db.Batches.Find(batchId);
                    // A batch with any line being picked on a device cannot be allocated; the same
                    // check guards unallocate, assign, release, hold and unassign.
                    if (check.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
                    {
                        return ErrorCheck.Error(string.Format("An order on Batch #{0} is active on a device",
                            check.Name));
                    }
                    AllocationService.AllocateBatch(batchId);
                    break;
                case "unallocate":
                    var check2 = Db.Batches.Find(batchId);
                    if (check2.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
                    {
                        return ErrorCheck.Error(string.Format("An order on Batch #{0} is active on a device",
                            check2.Name));
                    }
                    AllocationService.UnallocateBatch(batchId);
                    break;
                case "assign":
                    var aBatch = Db.Batches.Find(batchId);
                    // A closed batch is rejected before the picking check.
                    if (aBatch.Status == BatchStatus.Closed)
                    {
                        return ErrorCheck.Error("Batch closed, cannot assign");
                    }
                    if (aBatch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
                    {
                        return ErrorCheck.Error(string.Format("An order on Batch #{0} is active on a device",
                            aBatch.Name));
                    }

                    // Every line's PickRequired is reset to its ordered quantity. Only orders that
                    // are Available move to InProcess and get a timestamp in the configured time
                    // zone; orders in other statuses keep their status.
                    foreach (var order in aBatch.OrderHeaders)
                    {
                        order.OrderDetails.ToList().ForEach(i =>
                        {
                            i.PickRequired = i.QtyOrdered;
                        });
                        if (order.OrderStatus == OrderStatus.Available)
                        {
                            order.OrderStatus = OrderStatus.InProcess;
                            order.InProcessDateTime =
                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
                        }
                    }
                    // The batch status is recomputed with the changed orders before one
                    // SaveChanges stores everything.
                    BatchService.CheckBatchStatus(aBatch, true);
                    Db.SaveChanges();
                    break;
                case "release":
                    var rBatch = Db.Batches.Find(batchId);
                    if (rBatch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
                    {
                        return ErrorCheck.Error(string.Format("An order on Batch #{0} is active on a device",
                            rBatch.Name));
                    }

                    // Queries the database rather than the loaded collection: if any line of the
                    // batch has a device, the batch goes back to InProcess, otherwise it becomes
                    // Available.
                    rBatch.Status = Db.OrderDetails.Any(od => od.OrderHeader.BatchId == rBatch.Id && od.DeviceId != null)
                        ? BatchStatus.InProcess
                        : BatchStatus.Available;

                    foreach (var order in rBatch.OrderHeaders)
                    {
                        OrderService.SetOrderRelease(order.Id);
                    }

                    Db.SaveChanges();
                    break;
                case "hold":
                    var bBatch = Db.Batches.Find(batchId);
                    if (bBatch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
                    {
                        return ErrorCheck.Error(string.Format("An order on Batch #{0} is active on a device",
                            bBatch.Name));
                    }
                    // Already held or closed batches are left untouched and still count as
                    // success.
                    if (bBatch.Status != BatchStatus.Hold && bBatch.Status != BatchStatus.Closed)
                    {
                        bBatch.Status = BatchStatus.Hold;
                        foreach (var order in bBatch.OrderHeaders)
                        {
                            OrderService.SetOrderHold(order.Id);
                        }
                        Db.SaveChanges();
                    }
                    break;
                case "changesequence":
                    var cBatch = Db.Batches.Find(batchId);
                    // This action requires a sequence; a null value makes .Value throw
                    // InvalidOperationException.
                    cBatch.Sequence = sequence.Value;
                    Db.SaveChanges();
                    break;
                case "setNote":
                    var dBatch = Db.Batches.Find(batchId);
                    dBatch.Notes = note;
                    Db.SaveChanges();
                    break;
                case "unassign":
                    var eBatch = Db.Batches.Find(batchId);
                    if (eBatch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
                    {
                        return ErrorCheck.Error(string.Format("An order on Batch #{0} is active on a device",
                            eBatch.Name));
                    }

                    foreach (var order in eBatch.OrderHeaders)
                    {
                        OrderService.ResetInProcess(order.Id);
                    }
                    // Only an InProcess batch is reset to Available; other statuses are kept.
                    if (eBatch.Status == BatchStatus.InProcess)
                        eBatch.Status = BatchStatus.Available;
                    Db.SaveChanges();
                    break;
                case "complete":
                    // Success is judged by reloading the batch after CompleteBatch and checking
                    // that it reached Closed.
                    CompleteBatch(batchId);
                    var batch = Db.Batches.Find(batchId);
                    if (batch.Status != BatchStatus.Closed)
                    {
                        return ErrorCheck.Error(string.Format("Error force completing orders on batch {0}.", batch.Name));
                    }
                    break;
                case "delete":
                    var fBatch = Db.Batches.Find(batchId);
                    // The batch's order links are cleared before the batch itself is removed, and
                    // both changes are saved together.
                    fBatch.OrderHeaders.Clear();
                    Db.Batches.Remove(fBatch);
                    try
                    {
                        Db.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is logged and rethrown, so it surfaces as an exception
                        // rather than an ErrorCheck.
                        Logger.ErrorException("Error Deleting Batch", ex);
                        throw;
                    }
                    break;
            }

            return ErrorCheck.Success();
        }

        public ErrorCheck AddToBatch(int[] orderHeaderIds, int batchId, bool isPackOne)
        {
            // The service's boolean result is turned into the ErrorCheck shape the other batch
            // actions return.
            bool success = BatchService.AddOrdersToBatch(orderHeaderIds, batchId, isPackOne);

            return success
                ? ErrorCheck.Success()
                : ErrorCheck.Error("Error adding orders to batch.");
        }


        [RolePermission]
        public ActionResult BatchManager()
        {
            var devices = Db.Devices.OrderBy(d => d.Name).ToList();

            var cartTypes = Db.CartTypes.OrderBy(c => c.Name).ToList();

            ViewBag.Devices = devices;

            ViewBag.CartTypes = cartTypes;

            bool canEdit = false;
            // Editing is allowed only when the user's security level for BATCH/BATCHMANAGER is
            // exactly Edit.
            string userId = HttpContext.User.Identity.GetUserId();
            if (SecurityService.GetSecurityLevel(userId, "BATCH", "BATCHMANAGER") == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            // Page size and date range come from the AppSettings stored in
            // HttpContext.Items["settings"], which must already be set for this request; the page
            // size is passed to the view as a string.
            ViewBag.PageSize = ((AppSettings) HttpContext.Items["settings"]).ReportPageSize.ToString();

            ViewBag.DateRange = ((AppSettings) HttpContext.Items["settings"]).OrderManagementDateRange;

            return View();
        }

        #endregion
    }
}

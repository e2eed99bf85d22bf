/*
 * Chooses which batch ids a tablet should be offered next and passes them to NextBatchLogic.
 * NextBatch is the entry point: with a cart label it defers to NextBatchByCart, and otherwise it
 * forwards the requested batch id or null. NextBatchByCart first verifies the device, then loads
 * the cart by label and the user by id. It rejects a cart whose loaded orders are in an unusable
 * state, and narrows the candidates to batches assigned to that cart or to unassigned batches
 * matching its cart types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        public ActionResult NextBatchByCart(string deviceKey, string macAddr, int userId, string cart, int? batchId = null, bool reallocate = false)
        {
            VerifyDevice(deviceKey, macAddr);
            var dbCart = Db.Carts.FirstOrDefault(c => c.Label == cart);
            var user = Db.Users.Find(userId);

            if (dbCart != null)
            {
                // A cart already holding order details is judged by the batch of its first detail.
                // Any of the three checks below fails with "Cart Unavailable".
                if (dbCart.CurrentCartOrderDetails.Count > 0)
                {
                    var cartOrderDetail = dbCart.CurrentCartOrderDetails.First();

                    if (batchId.HasValue)
                    {
                        // A caller asking for a specific batch must ask for the one already on the
                        // cart.
                        if (cartOrderDetail.OrderHeader.BatchId != batchId.Value)
                        {
                            return Json(JsonResponse.Error("Cart Unavailable"), JsonRequestBehavior.AllowGet);
                        }
                    }

                    // Only batches that are Available or InProcess may be resumed. A missing batch
                    // is rejected here, so later code can read the first detail's batch without a
                    // null check.
                    if (cartOrderDetail.OrderHeader.Batch == null || (cartOrderDetail.OrderHeader.Batch.Status != BatchStatus.InProcess && cartOrderDetail.OrderHeader.Batch.Status != BatchStatus.Available))
                    {
                        return Json(JsonResponse.Error("Cart Unavailable"), JsonRequestBehavior.AllowGet);
                    }

                    // Every detail on the cart must belong to an order that is in some batch, not
                    // just the first one.
                    if (dbCart.CurrentCartOrderDetails.Any(d => d.OrderHeader.BatchId == null))
                    {
                        return Json(JsonResponse.Error("Cart Unavailable"), JsonRequestBehavior.AllowGet);
                    }
                }

                // Carts without cart types skip all filtering and fall through to the plain batch
                // id handling at the end.
                if (dbCart.CartTypes != null && dbCart.CartTypes.Count > 0)
                {
                    if (batchId == null)
                    {
                        // Sorting is by status in descending enum order, then by Sequence, then by
                        // CreateDateTime, so the first id handed on follows that priority.
                        var availableAndInProcess = Db.Batches
                                                .Where(b => (b.Status == BatchStatus.Available || b.Status == BatchStatus.InProcess) 
                                                      && b.OrderHeaders.Count > 0
                                                      && b.CartId == dbCart.Id)
                                                .OrderByDescending(b => b.Status)
                                                .ThenBy(b => b.Sequence)
                                                .ThenBy(b => b.CreateDateTime)
                                                .ToList();

                        // If the batch already on the cart is still Available or InProcess and
                        // assigned to this cart, it is the only candidate sent.
                        if (dbCart.CurrentCartOrderDetails.Count > 0)
                        {
                            //check to make sure the batch is still available and if so send it.
                            var currentBatch = dbCart.CurrentCartOrderDetails.First().OrderHeader.Batch;
                            // If the batch is absent from the list, the code falls through and
                            // considers the other batches of the cart.
                            var onCartBatch = availableAndInProcess.FirstOrDefault(b => b.Id == currentBatch.Id);
                            if (onCartBatch != null)
                            {
                                return NextBatchLogic(deviceKey, macAddr, userId, new List<int> { onCartBatch.Id }, reallocate);
                            }
                        }

                        if (availableAndInProcess.Count > 0)
                        {
                            // Keeps only batches with an order of one of the cart's types.
                            var filteredBatches = availableAndInProcess.Where(b =>
                                b.OrderHeaders.Any(o => dbCart.CartTypes.Any(t => t.Id == o.CartTypeId))).ToList();

                            // Batches with any detail already on some cart are dropped. The ToList
                            // snapshot allows removing from filteredBatches while looping, which
                            // would otherwise throw.
                            foreach (var filteredBatch in filteredBatches.Where(b => b.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.CurrentCartId != null))).ToList())
                            {
                                filteredBatches.Remove(filteredBatch);
                            }

                            var batches = filteredBatches.Select(b => b.Id).ToList();

                            // Once the cart has any assigned batch, unassigned batches are not
                            // considered, even if filtering leaves this list empty.
                            return NextBatchLogic(deviceKey, macAddr, userId, batches, reallocate);
                        }

                        // Filtering by cart type runs after ToList, in memory, because the
                        // CartTypes lookup is evaluated on loaded objects rather than by the
                        // database.
                        var unassignedBatches = Db.Batches
                                                .Where(b => (b.Status == BatchStatus.Available || b.Status == BatchStatus.InProcess)
                                                      && b.OrderHeaders.Count > 0
                                                      && b.CartId == null)
                                                .OrderByDescending(b => b.Status)
                                                .ThenBy(b => b.Sequence)
                                                .ThenBy(b => b.CreateDateTime)
                                                .ToList()
                                                .Where(b => b.OrderHeaders.Any(o => dbCart.CartTypes.Any(t => t.Id == o.CartTypeId)))
                                                .Select(b => b.Id)
                                                .ToList();

                        // This path is reached only when no Available or InProcess batch with
                        // orders is assigned to the cart. It can pass an empty list when no
                        // unassigned batch matches the cart types.
                        return NextBatchLogic(deviceKey, macAddr, userId, unassignedBatches, reallocate);
                    }
                    else
                    {
                        // An explicit batch id on a typed cart is passed on without checking
                        // status or cart type here.
                        var onCartBatch = new List<int> { (int)batchId };
                        return NextBatchLogic(deviceKey, macAddr, userId, onCartBatch, reallocate);
                    }
                }
            }
            else
            {
                // An unknown cart label is an error only for users whose group requires cart type
                // selection. Other users fall through as if no cart was given.
                if (user.Group.CartTypeSelection)
                {
                    return Json(JsonResponse.Error("Invalid Cart."), JsonRequestBehavior.AllowGet);
                }
            }

            // Null, rather than an empty list, is passed when no batch was requested.
            if (batchId == null)
            {
                return NextBatchLogic(deviceKey, macAddr, userId, null, reallocate);
            }

            return NextBatchLogic(deviceKey, macAddr, userId, new List<int> { (int)batchId }, reallocate);
        }

        public ActionResult NextBatch(string deviceKey, string macAddr, int userId, int? batchId = null, bool reallocate = false, string cart = null)
        {
            // An empty string is treated the same as no cart.
            if (!string.IsNullOrEmpty(cart))
            {
                return NextBatchByCart(deviceKey, macAddr, userId, cart, batchId, reallocate);
            }

            if (batchId != null)
            {
                return NextBatchLogic(deviceKey, macAddr, userId, new List<int> { (int)batchId }, reallocate);
            }

            return NextBatchLogic(deviceKey, macAddr, userId, null, reallocate);
        }
    }
}

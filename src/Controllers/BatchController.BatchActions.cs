/*
 * Batch maintenance actions for the controller: editing and deleting a batch, putting it on hold
 * and releasing it, resetting picks or in-process state, clearing active flags, and allocating
 * stock. Most actions that change state first refuse to act while any order detail in the batch
 * has PickActive set, and send the user back to Edit with an errorMessage route value. Changes are
 * made on the controller's Db context and committed by one SaveChanges near the end of each
 * action. Work on individual orders goes to OrderService and allocation goes to AllocationService.
 * ResetPicks and ClearActiveFlag also write HistoryLog rows on a background thread that uses its
 * own DataContext.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using System.Web;
using EntityFramework.Extensions;
using Microsoft.AspNet.Identity;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Services;
using AutoMapper;
using TabletDirector.Filters;
using TabletDirector.Models.ViewModels;
using System.Threading;

namespace TabletDirector.Controllers
{
    public partial class BatchController : Controller
    {
        /// <summary>
        /// Eager-loads the batch's orders, compartments, details, items, picks and pick locations
        /// so the view can render them without further queries; Single throws if no batch has this
        /// id.
        /// </summary>
        [RolePermission]
        public ActionResult Edit(int id)
        {
            Batch batch = Db.Batches
                .Include(b => b.OrderHeaders)
                .Include(b => b.OrderHeaders.Select(oh => oh.CartCompartment))
                .Include(b => b.OrderHeaders.Select(oh => oh.OrderDetails.Select(od => od.ItemMaster)))
                .Include(b => b.OrderHeaders.Select(oh => oh.OrderDetails.Select(od => od.OrderDetailPicks)))
                .Include(b => b.OrderHeaders.Select(oh => oh.OrderDetails.Select(od => od.PickLocation)))
                .Single(b => b.Id == id);

            var canEdit = false;
            var user = HttpContext.User.Identity.GetUserId();
            // Only an exact Edit level for BATCH/EDIT enables editing in the view; any other level
            // leaves CanEdit false.
            var securityLevel = SecurityService.GetSecurityLevel(user, "BATCH", "EDIT");
            if (securityLevel == SecurityLevel.Edit)
            {
                canEdit = true;
            }
            ViewBag.CanEdit = canEdit;

            // Area list sorted by name, with the batch's current area preselected.
            ViewBag.AreaId = new SelectList(Db.Areas.OrderBy(a => a.Name), "Id", "Name", batch.AreaId);
            ViewBag.Cases = Settings.MultipleUOM;
            return View(batch);
        }

        /// <summary>
        /// The posted batch is detached, so it is checked for a duplicate name, attached as
        /// Modified, saved, and then redirected to the GET Edit. ViewBag is rebuilt on every path
        /// that re-renders the view because it does not survive the request.
        /// </summary>
        [HttpPost]
        [RolePermission]
        public ActionResult Edit(Batch batch)
        {
            if (ModelState.IsValid)
            {
                // Excluding the batch's own Id lets a batch be saved under its unchanged name. For
                // example, batch 7 saved again as "B100" passes, but batch 8 renamed to "B100" is
                // rejected.
                if (Db.Batches.Any(b => b.Name == batch.Name && b.Id != batch.Id))
                {
                    ModelState.AddModelError("ErrorMessage", "An Batch with the same batch number already exists");
                    ViewBag.AreaId = new SelectList(Db.Areas.OrderBy(a => a.Name), "Id", "Name", batch.AreaId);
                    ViewBag.Cases = Settings.MultipleUOM;
                    return View(batch);
                }

                // Marking the entity Modified makes SaveChanges update all of its scalar columns
                // from the posted values.
                Db.Entry(batch).State = EntityState.Modified;
                Db.SaveChanges();
                return RedirectToAction("Edit", new { id = batch.Id });
            }

            ViewBag.AreaId = new SelectList(Db.Areas.OrderBy(a => a.Name), "Id", "Name", batch.AreaId);
            ViewBag.Cases = Settings.MultipleUOM;
            return View(batch);
        }

        [RolePermission]
        public ActionResult Delete(int id) 
        {
            var batch = Db.Batches.Find(id);
            return View(batch); 
        }

        [HttpPost, ActionName("Delete")]
        [RolePermission]
        public ActionResult DeleteConfirmed(int id)
        {
            var batch = Db.Batches.Find(id);
            // Deletion is refused if the batch itself or any of its orders is In Process.
            if (batch.Status == BatchStatus.InProcess) return RedirectToAction("Delete", new { message = "Batch/Order status In Process." });
            if (batch.OrderHeaders.Any(oh => oh.OrderStatus == OrderStatus.InProcess)) return RedirectToAction("Delete", new { message = "Batch/Order status In Process." });

            // Orders are unlinked from the batch, compartment and cart type rather than deleted,
            // so the order headers remain after the batch row is removed.
            foreach (var oh in batch.OrderHeaders)
            {
                oh.BatchId = null;
                oh.CartCompartmentId = null;
                oh.CartTypeId = null;
            }
            Db.Batches.Remove(batch);
            Db.SaveChanges();

            return RedirectToAction("BatchManager");
        }

        public ActionResult SetBatchHold(int id)
        {
            var batch = Db.Batches.Single(b => b.Id == id);
            // Hold and Closed batches are left unchanged.
            if (batch.Status == BatchStatus.Hold || batch.Status == BatchStatus.Closed)
            {
                return RedirectToAction("Edit", new { id });
            }

            // The status change is committed only by the SaveChanges below, which the
            // active-device return skips.
            batch.Status = BatchStatus.Hold;

            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name)});
            }

            foreach (var oh in batch.OrderHeaders)
            {
                OrderService.SetOrderHold(oh.Id);
            }

            Db.SaveChanges();
            return RedirectToAction("Edit", new { id });
        }

        /// <summary>
        /// Release applies only to batches on Hold; any other status just returns to Edit.
        /// </summary>
        public ActionResult SetBatchRelease(int id)
        {
            var batch = Db.Batches.Single(b => b.Id == id);
            if (batch.Status != BatchStatus.Hold)
            {
                return RedirectToAction("Edit", new { id });
            }
            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name) });
            }

            // The status is queried from the database. If any detail of this batch already has a
            // DeviceId, the batch becomes InProcess; otherwise it becomes Available.
            batch.Status = Db.OrderDetails.Any(od => od.OrderHeader.BatchId == batch.Id && od.DeviceId != null) ? BatchStatus.InProcess : BatchStatus.Available;
            foreach (var oh in batch.OrderHeaders)
            {
                OrderService.SetOrderRelease(oh.Id);
            }

            Db.SaveChanges();
            return RedirectToAction("Edit", new { id });
        }

        /// <summary>
        /// Returns the batch to an unpicked state. It clears the cart, order status, timestamps and
        /// pack/verify flags, and resets each detail's device, cart, status and verification. It
        /// also removes pick, lot/serial and shipping-box records.
        /// </summary>
        public ActionResult ResetPicks(int id)
        {
            var batch = Db.Batches.Single(b => b.Id == id);
            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name) });
            }

            Logger.Debug("ResetPicks - Batch: {0}", batch.Name);
            batch.Status = BatchStatus.Available;
            batch.CartId = null;
            batch.Cart = null;
            foreach (var oh in batch.OrderHeaders)
            {
                oh.OrderStatus = OrderStatus.Available;
                oh.CompletedDateTime = null;
                oh.InProcessDateTime = null;
                oh.IsPacked = false;
                oh.IsVerified = false;

                foreach (var od in oh.OrderDetails)
                {
                    od.CurrentCartId = null;
                    od.DeviceId = null;
                    od.Status = OrderDetailStatus.Available;

                    od.VerifyStatus = OrderDetailVerifyStatus.Unverified;
                    od.VerifiedUserId = null;
                    // ToList snapshots the collections so that removing entities from the DbSet
                    // does not alter a collection while it is being enumerated.
                    od.OrderDetailPicks.ToList().ForEach((odp) => Db.OrderDetailPicks.Remove(odp));
                    od.OrderDetailLotSerials.ToList().ForEach((odl) => Db.OrderDetailLotSerials.Remove(odl));
                    od.PickActive = false;
                }

                var oh1 = oh;
                // This bulk Delete from EntityFramework.Extensions runs directly against the
                // database as its own statement, separate from the SaveChanges below.
                Db.ShippingBoxes.Where(sb => sb.OrderHeaderId == oh1.Id).Delete();
            }

            // Site and batch are captured in locals for the thread. The thread opens its own
            // DataContext from the site's connection string instead of sharing the request's
            // context.
            var thisSite = Site;
            var batchHistory = batch;
            // The history write runs fire-and-forget, and its errors are only traced. It starts
            // before Db.SaveChanges, so a ResetPicks record can be written even if that save then
            // fails.
            var thread = new Thread(() =>
            {
                try
                {
                    using (var dbx = new DataContext(thisSite.ConnectionString))
                    {
                        // DateTime1 keeps the batch's creation time; RecordDateTime is the current
                        // UTC time converted to the site's time zone.
                        var historyLog = new HistoryLog
                        {
                            Batch = batchHistory.Name,
                            DateTime1 = batchHistory.CreateDateTime,
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Type = HistoryLogRecordType.ResetPicks
                        };
                        dbx.HistoryLogs.Add(historyLog);
                        dbx.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            thread.Start();

            Db.SaveChanges();
            return RedirectToAction("Edit", new { id });
        }

        public ActionResult ResetInProcess(int id)
        {
            var batch = Db.Batches.Find(id);
            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name) });
            }

            Logger.Debug("ResetInProcess - Batch: {0}", batch.Name);
            // Each order's reset is delegated to OrderService before the batch status is adjusted.
            foreach (var oh in batch.OrderHeaders)
            {
                OrderService.ResetInProcess(oh.Id);
            }

            // Only an InProcess batch is moved back to Available; other statuses are kept.
            if (batch.Status == BatchStatus.InProcess)
            {
                batch.Status = BatchStatus.Available;
            }

            Db.SaveChanges();
            return RedirectToAction("Edit", new { id });
        }

        /// <summary>
        /// This action has no active-device check because it is the one that clears PickActive on
        /// every detail of the batch. The flags are saved before the history thread starts.
        /// </summary>
        public ActionResult ClearActiveFlag(int id)
        {
            var batch = Db.Batches.Find(id);

            // Order numbers are copied into a plain list so the background thread logs one
            // HistoryLog per order without walking the order headers.
            var orderNumbers = new List<string>();
            foreach (var oh in batch.OrderHeaders)
            {
                orderNumbers.Add(oh.OrderNumber);
                foreach (var od in oh.OrderDetails)
                {
                    od.PickActive = false;
                }
            }
            Db.SaveChanges();

            var thisSite = Site;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var dbx = new DataContext(thisSite.ConnectionString))
                    {
                        foreach (var number in orderNumbers)
                        {
                            var historyLog = new HistoryLog
                            {
                                OrderNumber = number,
                                DateTime1 = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Batch = batch.Name,
                                Type = HistoryLogRecordType.ClearActiveFlag
                            };
                            dbx.HistoryLogs.Add(historyLog);
                        }

                        // All history rows for the batch are committed together in a single
                        // SaveChanges.
                        dbx.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            thread.Start();

            return RedirectToAction("Edit", new { id });
        }

        /// <summary>
        /// Each allocation action bypasses caching, applies the same active-device check, and then
        /// hands the batch id to AllocationService.
        /// </summary>
        [NoCache]
        public ActionResult AllocateBatch(int id)
        {
            var batch = Db.Batches.Find(id);
            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name) });
            }
            AllocationService.AllocateBatch(id);
            return RedirectToAction("Edit", new { id });
        }

        /// <summary>
        /// Same check-then-delegate pattern as AllocateBatch, calling ReallocateBatch.
        /// </summary>
        [NoCache]
        public ActionResult ReallocateBatch(int id)
        {
            var batch = Db.Batches.Find(id);
            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name) });
            }
            AllocationService.ReallocateBatch(id);
            return RedirectToAction("Edit", new { id });
        }

        /// <summary>
        /// Same check-then-delegate pattern as AllocateBatch, calling UnallocateBatch.
        /// </summary>
        [NoCache]
        public ActionResult UnallocateBatch(int id)
        {
            var batch = Db.Batches.Find(id);
            if (batch.OrderHeaders.Any(o => o.OrderDetails.Any(d => d.PickActive)))
            {
                return RedirectToAction("Edit", new { id, errorMessage = string.Format("An Order in Batch# {0} is active on a device", batch.Name) });
            }
            AllocationService.UnallocateBatch(id);
            return RedirectToAction("Edit", new { id });
        }
    }
}

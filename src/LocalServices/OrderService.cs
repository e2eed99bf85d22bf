/*
 * Moves orders through a picking workflow for one site: hold and release, completion, resetting
 * in-process work and picks, removal from a batch, line duplication and splitting each quantities
 * into cases. The constructor finds the site from the request host and opens a DataContext on that
 * site's database. Most methods load an order header, change the status of the header, its lines
 * and its batch, then save. After a change, each method writes a HistoryLog row on a new thread
 * with its own context, where failures are only traced. Several methods also report to the host
 * through HostService. RemoveFromBatch runs ResetPicks after clearing the batch link.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Web;
using TabletDirector.Helpers;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Services;
using EntityFramework.Extensions;
using System.Data;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// Holds one DataContext per instance. Methods that go through Db share its change tracker, so
    /// an entity loaded or added by one call stays tracked for the next, as ConvertEachesToCases
    /// and DuplicateOrderLine do.
    /// </summary>
    public class OrderService
    {
        /// <summary>
        /// Context on the resolved site's database. It is never assigned when the constructor ends
        /// the request for an unknown host.
        /// </summary>
        private DataContext Db { get; set; }
		private ILoggerService Logger { get; set; }
        private IHttpContextWrapper RequestContext { get; set; }
        /// <summary>
        /// Site row from the master database that matches the request host. Its connection string
        /// also opens every background logging context and the separate contexts in CompleteOrder
        /// and RemoveFromBatch.
        /// </summary>
        private Site site { get; set; }
        /// <summary>
        /// Sends order-lock, pick-complete, order-complete and batch-complete messages to the host.
        /// </summary>
        private HostService HostService { get; set; }
        /// <summary>
        /// First AppSettings row of the site database. It is passed to
        /// DateTimeHelper.ConvertToTimeZone for the timestamps this class writes.
        /// </summary>
        public AppSettings Settings { get; set; }

        public OrderService(DataContext db, IHttpContextWrapper requestContext, HostService hostService, ILoggerService logger)
        {
            RequestContext = requestContext;
            HostService = hostService;
            Logger = logger;
            // Only the host part of the request URL is read, and only to choose between sites when
            // the master database holds more than one.
            var hostName = RequestContext.Request.Url.Host;

            var masterContext = new MasterDataContext();
            // With several sites, the host name must match a Site row. With exactly one site, that
            // site is used whatever the host. With no site at all, FirstOrDefault yields null and
            // the IsStandalone check below throws.
            if (masterContext.Sites.Count() > 1)
            {
                site = masterContext.Sites.FirstOrDefault(s => s.HostName == hostName);
                if (site == null)
                {
                    // An unknown host ends the request with status 500 and no body, then returns
                    // before Db and Settings are assigned.
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    HttpContext.Current.Response.SuppressContent = true;
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = masterContext.Sites.FirstOrDefault();
            }

            // A standalone site uses the local DataContext entry from the configuration file in
            // place of its stored connection string. The value is only changed on the in-memory
            // Site object.
            if (site.IsStandalone)
            {
                site.ConnectionString = ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }

            Db = new DataContext(site.ConnectionString);
            // First throws when the AppSettings table is empty, so a site database needs at least
            // one settings row.
            Settings = Db.AppSettings.First();
        }

        /// <summary>
        /// Puts an order on hold and returns without change if it is already held or complete.
        /// Single throws when no header has the id. Lines not yet Complete or Packed go back to
        /// Available and lose their device. A batched order also puts its whole batch on hold.
        /// </summary>
        public void SetOrderHold(int orderHeaderid)
        {
            var orderHeader = Db.OrderHeaders
                .Include(oh => oh.OrderDetails)
                .Include(oh => oh.Batch).Single(oh => oh.Id == orderHeaderid);

            if (orderHeader.OrderStatus == OrderStatus.Hold || orderHeader.OrderStatus == OrderStatus.Complete)
            {
                return;
            }

            orderHeader.OrderStatus = OrderStatus.Hold;
            // This bulk Update from EntityFramework.Extensions runs as its own database statement
            // when called, outside the change tracker and before the SaveChanges below. Example:
            // lines in Complete, Packed and InProcess status leave only the InProcess line
            // changed, to Available with DeviceId null.
            Db.OrderDetails
                .Where(od => od.OrderHeaderId == orderHeaderid &&
                                        od.Status != OrderDetailStatus.Complete &&
                                        od.Status != OrderDetailStatus.Packed).Update(od => new OrderDetail
                                        {
                                            Status = OrderDetailStatus.Available,
                                            DeviceId = null
                                        });

            // The batch goes on hold whatever the state of its other orders. SetOrderRelease
            // reopens it only once no order in it remains held.
            if (orderHeader.BatchId != null)
            {
                orderHeader.Batch.Status = BatchStatus.Hold;
            }

            Db.SaveChanges();

            // The history row is written after the save on a new thread with a separate context,
            // so the caller does not wait for it. Any failure there goes only to the trace output.
            var threadOrderHold = new Thread(() =>
            {
                try
                {
                    using (var masterServiceDb = new DataContext(site.ConnectionString))
                    {
                        var log = new HistoryLog
                        {
                            OrderNumber = orderHeader.OrderNumber,
                            DateTime1 =
                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Type = HistoryLogRecordType.OrderHold,
                            Batch = orderHeader.BatchId != null ? orderHeader.Batch.Name : null,
                            Attributes = orderHeader.ExternalId
                        };
                        masterServiceDb.HistoryLogs.Add(log);
                        masterServiceDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            threadOrderHold.Start();
        }

        /// <summary>
        /// Releases a held order. Orders not on hold are left unchanged. SetOrderHold clears the
        /// device only on lines that are not Complete or Packed. So an order where such a line kept
        /// its device becomes InProcess, and one with no device on any line becomes Available.
        /// </summary>
        public void SetOrderRelease(int orderHeaderId)
        {
            var orh = Db.OrderHeaders
                .Include(oh => oh.Batch)
                .Include(oh => oh.Batch.OrderHeaders)
                .Single(o => o.Id == orderHeaderId);
            if (orh == null || orh.OrderStatus != OrderStatus.Hold)
            {
                return;
            }

            if (orh.OrderDetails.Any(d => d.DeviceId != null))
            {
                orh.OrderStatus = OrderStatus.InProcess;
            }
            else
            {
                orh.OrderStatus = OrderStatus.Available;
            }


            // A held batch returns to Available only when no other order in it is still on hold.
            // Example: orders A and B of one batch are both held. Releasing A leaves the batch on
            // hold, and releasing B afterwards reopens it.
            if (orh.Batch != null && orh.Batch.Status == BatchStatus.Hold)
            {
                if (!orh.Batch.OrderHeaders.Any(oh2 => oh2.OrderStatus == OrderStatus.Hold && oh2.Id != orh.Id))
                {
                    orh.Batch.Status = BatchStatus.Available;
                }
            }

            Db.SaveChanges();

            // Logged after the save on its own thread and context, like the hold record, with a
            // null batch name for an unbatched order.
            var threadOrderRelease = new Thread(() =>
            {
                try
                {
                    using (var masterServiceDb = new DataContext(site.ConnectionString))
                    {
                        var log = new HistoryLog
                        {
                            OrderNumber = orh.OrderNumber,
                            DateTime1 =
                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Type = HistoryLogRecordType.OrderRelease,
                            Batch = orh.Batch == null ? null : orh.Batch.Name,
                            Attributes = orh.ExternalId
                        };
                        masterServiceDb.HistoryLogs.Add(log);
                        masterServiceDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            threadOrderRelease.Start();
        }

        /// <summary>
        /// Completes an order: marks it and its open lines complete, reports each line and the
        /// whole order to the host, and closes the batch when every order in it is complete. Any
        /// exception is swallowed; a failure part way sets the order status back so a retry runs
        /// again, keeps the other changes saved up to that point and sends nothing after it.
        /// </summary>
        public void CompleteOrder(int id)
        {
            OrderStatus? previousStatus = null;
            DateTime? previousCompletedDateTime = null;
            try
            {
                
                // Works on a context separate from Db, disposed at the end of the block. Find
                // returns null for an unknown id, so the next line throws and reaches the catch
                // with previousStatus still null, and nothing is restored.
                using (var masterServiceDb = new DataContext(site.ConnectionString))
                {
                    var order = masterServiceDb.OrderHeaders.Find(id);
                    // Repeated calls on a finished order return here, before any line change or
                    // host message.
                    if (order.OrderStatus == OrderStatus.Complete) return;
                    previousStatus = order.OrderStatus;
                    previousCompletedDateTime = order.CompletedDateTime;
                    order.OrderStatus = OrderStatus.Complete;
                    order.CompletedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings);
                    // The header status is saved before any line is processed; after a later
                    // failure the catch below sets it back.
                    masterServiceDb.SaveChanges();
                    // The cart of the first line that has one is given to lines without a cart
                    // below. The zero-quantity picks then carry that cart's label.
                    var orderCart = order.OrderDetails.FirstOrDefault(od => od.CurrentCart != null);
                    Cart usedCart = null;
                    if (orderCart != null && orderCart.CurrentCart != null)
                    {
                        usedCart = orderCart.CurrentCart;
                    }

                    foreach (var detail in order.OrderDetails)
                    {
                        // Complete and Packed lines keep their status; every other line is set to
                        // Complete.
                        if (detail.Status != OrderDetailStatus.Complete &&
                            detail.Status != OrderDetailStatus.Packed)
                        {
                            detail.Status = OrderDetailStatus.Complete;
                        }

                        // A line with no pick record gets one zero-quantity pick, saved at once,
                        // and a zero-quantity pick-complete message to the host. Lines that
                        // already have picks skip this and appear only in the order-complete
                        // message below.
                        if (detail.OrderDetailPicks.Count <= 0)
                        {
                            if (detail.CurrentCart == null && usedCart != null)
                            {
                                detail.CurrentCart = usedCart;
                            }

                            // The cart label falls back from the current cart to the previous one
                            // and is empty when the line has neither. cartTypeName is never filled
                            // in.
                            var cartLabel = "";
                            var cartTypeName = "";
                            if (detail.CurrentCart != null)
                            {
                                cartLabel = detail.CurrentCart.Label;
                            }
                            else if (detail.PreviousCart != null)
                            {
                                cartLabel = detail.PreviousCart.Label;
                            }

                            var odp = new OrderDetailPick
                            {
                                OrderDetailId = detail.Id,
                                PickedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Quantity = 0,
                                BatchName = order.Batch == null ? "" : order.Batch.Name,
                                CartLabel = cartLabel,
                                CartTypeName = cartTypeName,
                                PackComplete = false,
                                UOM = detail.UnitOfMeasure
                            };
                            detail.OrderDetailPicks.Add(odp);
                            // This save also writes every change made to earlier lines in the
                            // loop, since they share this context.
                            masterServiceDb.SaveChanges();

                            var pickComplete = new PickComplete
                            {
                                PickLocation =
                                    "",
                                OrderNumber = detail.OrderHeader.OrderNumber,
                                ItemNumber = detail.ItemMaster.ItemNumber,
                                LineNote = detail.Notes,
                                HostId = detail.HostId,
                                OrderExternalId = detail.OrderHeader.ExternalId,
                                UOM = detail.UnitOfMeasure,
                                Quantity = 0,
                                PickedDateTime = odp.PickedDateTime,
                                BatchName = order.Batch == null ? "" : order.Batch.Name,
                                Details = new List<PickCompleteDetail>
                                {
                                    new PickCompleteDetail
                                    {
                                        DetailQuantity = 0
                                    }
                                },
                                LineNumber = detail.LineNumber
                            };

                            // Each pick-complete history row goes on its own thread, and the
                            // lambda captures this iteration's detail and pickComplete. Serial and
                            // Lot join the detail values with commas. With the single detail built
                            // above, Aggregate returns that one value unchanged.
                            var threadPickComplete = new Thread(() =>
                            {
                                try
                                {
                                    using (var historyLogDb = new DataContext(site.ConnectionString))
                                    {
                                        var log = new HistoryLog
                                        {
                                            OrderNumber = pickComplete.OrderNumber,
                                            Location1 = pickComplete.PickLocation,
                                            Qty1 = pickComplete.Quantity.ToString(),
                                            UOM = pickComplete.UOM.ToUOMString(),
                                            CartLabel = pickComplete.CartLabel,
                                            ItemNumber = pickComplete.ItemNumber,
                                            ItemDescription = detail.ItemMaster.ItemDescription,
                                            User = pickComplete.UserId,
                                            Batch = pickComplete.BatchName,
                                            Serial = pickComplete.Details != null ? pickComplete.Details.Select(d => d.SerialNumber).Aggregate((c, n) => c + ", " + n) : "",
                                            Lot = pickComplete.Details != null ? pickComplete.Details.Select(d => d.LotNumber).Aggregate((c, n) => c + ", " + n) : "",

                                            DateTime1 =
                                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                            RecordDateTime =
                                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                            Type = HistoryLogRecordType.PickComplete,
                                            Attributes = pickComplete.HostId
                                        };
                                        historyLogDb.HistoryLogs.Add(log);
                                        historyLogDb.SaveChanges();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.TraceError(ex.ToString());
                                }
                            });
                            threadPickComplete.Start();
                            // The host message is sent from the calling thread while the history
                            // row is written separately. Neither waits on the other.
                            HostService.SendPickComplete(pickComplete, detail.Id);
                        }
                    }

                    // CompletedShort is true when any line's ordered quantity is above the sum of
                    // its picks. Example: quantity 5 with picks of 3 and 0 gives 5 > 3, so the
                    // order is short. A line given only the zero pick above counts as short
                    // whenever its quantity is above zero. The cart label comes from the first
                    // line only.
                    var orderComplete = new OrderComplete
                    {
                        OrderNumber = order.OrderNumber,
                        Cart = order.OrderDetails.Any() && order.OrderDetails.First().CurrentCart != null ? order.OrderDetails.First().CurrentCart.Label : null,
                        BatchName = order.Batch == null ? null : order.Batch.Name,
                        CartCompartment = order.CartCompartment == null ? null : order.CartCompartment.CompartmentName,
                        CartType = order.CartType == null ? null : order.CartType.Name,
                        PickCompletes = new List<PickComplete>(),
                        HostId = order.ExternalId,
                        SystemDefinedField = order.SystemDefinedField,
                        CompletedShort =
                            order.OrderDetails.Any(
                                od =>
                                    od.Quantity >
                                    od.OrderDetailPicks.Sum(odp => odp.Quantity)),
                        Host = order.ECommerceShop,
                        CustomField1 = order.CustomField1,
                        CustomField2 = order.CustomField2,
                        CustomField3 = order.CustomField3,
                        CustomField4 = order.CustomField4,
                        CustomField5 = order.CustomField5
                    };

                    // The log's DateTime1 is the completion time set above, which is already in
                    // the site time zone. Only RecordDateTime is converted again here.
                    var thread = new Thread(() =>
                    {
                        try
                        {
                            using (var historyLogDb = new DataContext(site.ConnectionString))
                            {
                                var log = new HistoryLog
                                {
                                    OrderNumber = orderComplete.OrderNumber,
                                    Batch = orderComplete.BatchName ?? null,
                                    DateTime1 =
                                        order.CompletedDateTime.Value,
                                    RecordDateTime =
                                        DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                    Type = HistoryLogRecordType.OrderComplete,
                                    CartLabel = orderComplete.Cart,
                                    CustomField1 = orderComplete.CustomField1,
                                    CustomField2 = orderComplete.CustomField2,
                                    CustomField3 = orderComplete.CustomField3,
                                    CustomField4 = orderComplete.CustomField4,
                                    CustomField5 = orderComplete.CustomField5.ToString(),
                                    Attributes = orderComplete.HostId
                                };
                                historyLogDb.HistoryLogs.Add(log);
                                historyLogDb.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                        }
                    });
                    thread.Start();

                    // This second pass builds one PickComplete for every line, including lines
                    // already reported singly above, and attaches them to the order message.
                    // PickedDateTime is the line's first pick time, or now when it has none.
                    // Quantity is the sum of all its picks.
                    foreach (var detail in order.OrderDetails)
                    {
                        var pc = new PickComplete
                        {
                            LineNumber = detail.LineNumber,
                            ItemNumber = detail.ItemMaster.ItemNumber,
                            LineNote = detail.Notes,
                            HostId = detail.HostId,
                            PickedDateTime = detail.OrderDetailPicks.FirstOrDefault(dp => dp.OrderDetailId == detail.Id) == null ? DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings) : detail.OrderDetailPicks.First(dp => dp.OrderDetailId == detail.Id).PickedDateTime,
                            OrderNumber = detail.OrderHeader.OrderNumber,
                            PickLocation = detail.PickLocationId == null ? null : detail.PickLocation.Name,
                            Quantity = detail.OrderDetailPicks.Sum(odp => odp.Quantity),
                            UOM = detail.UnitOfMeasure,
                            CartLabel = detail.CurrentCartId == null ? null : detail.CurrentCart.Label,
                            HasOverflow = detail.HasOverflow,
                            UserId = detail.OrderDetailPicks.Count > 0 && detail.OrderDetailPicks.First().User != null ? detail.OrderDetailPicks.First().User.UserName : null,
                            BatchName = order.BatchId == null ? null : order.Batch.Name,
                            CartCompartment = order.CartCompartment == null ? null : order.CartCompartment.CompartmentName,
                            CartType = order.CartType == null ? null : order.CartType.Name,
                            Details = detail.OrderDetailLotSerials
                            .Select(odl => new PickCompleteDetail
                            {
                                LotNumber = odl.LotNumber,
                                DetailQuantity = odl.Quantity,
                                SerialNumber = odl.SerialNumber
                            }).ToList()
                        };
                        orderComplete.PickCompletes.Add(pc);
                    }
                    // The order message goes to the host before the batch check, so it has been
                    // sent even if closing the batch then fails.
                    HostService.SendOrderComplete(orderComplete);

                    // The batch closes only when every order in it is complete, this one included,
                    // since its status was saved first. Example: a batch of three orders with two
                    // already complete closes when the third finishes here.
                    if (order.Batch != null)
                    {
                        var batch = order.Batch;
                        if (batch.OrderHeaders.All(oh => oh.OrderStatus == OrderStatus.Complete))
                        {
                            batch.Status = BatchStatus.Closed;

                            masterServiceDb.SaveChanges();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The header is restored in a fresh context to its earlier status and completion
                // time. Any error during that restore is dropped.
                if (previousStatus != null)
                {
                    try
                    {
                        using (var restoreDb = new DataContext(site.ConnectionString))
                        {
                            var restoreOrder = restoreDb.OrderHeaders.Find(id);
                            restoreOrder.OrderStatus = previousStatus.Value;
                            restoreOrder.CompletedDateTime = previousCompletedDateTime;
                            restoreDb.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void SplitOrder(int orderHeaderId)
        {
        }

        /// <summary>
        /// Copies a line into a new line on the same order. Status, carts, device, item, locations,
        /// quantity, line number and verification are carried over. Picks, lot/serial records, tags
        /// and shipping box items start empty. Find yields null for an unknown id, and the first
        /// property read then throws. After the save, the returned entity has its database id and
        /// stays tracked by Db.
        /// </summary>
        public OrderDetail DuplicateOrderLine(int orderLineId)
        {
            var line = Db.OrderDetails.Find(orderLineId);
            var newLine = new OrderDetail
            {
                Status = line.Status,
                CurrentCart = line.CurrentCart,
                CurrentCartId = line.CurrentCartId,
                Device = line.Device,
                DeviceId = line.DeviceId,
                HasOverflow = line.HasOverflow,
                HomeLocation = line.HomeLocation,
                HomeLocationId = line.HomeLocationId,
                HostId = line.HostId,
                ItemMaster = line.ItemMaster,
                ItemMasterId = line.ItemMasterId,
                LineNumber = line.LineNumber,
                Notes = line.Notes,
                OrderDetailLotSerials = new List<OrderDetailLotSerial>(),
                OrderDetailPicks = new List<OrderDetailPick>(),
                OrderDetailTags = new List<OrderDetailTag>(),
                OrderHeader = line.OrderHeader,
                OrderHeaderId = line.OrderHeaderId,
                PickActive = line.PickActive,
                PickLocation = line.PickLocation,
                PickLocationId = line.PickLocationId,
                PrePickStatus = line.PrePickStatus,
                PreviousCart = line.PreviousCart,
                PreviousCartId = line.PreviousCartId,
                Printed = line.Printed,
                Quantity = line.Quantity,
                Sequence = line.Sequence,
                ShippingBoxItems = new List<ShippingBoxItem>(),
                VerifiedUser = line.VerifiedUser,
                VerifiedUserId = line.VerifiedUserId,
                VerifyStatus = line.VerifyStatus,
                UnitOfMeasure = line.UnitOfMeasure,
                Color = line.Color,
                PresentationPriority = line.PresentationPriority
            };
            // Adding through the header's collection makes the save insert the line under this
            // order. The save also writes pending Db changes, including ConvertEachesToCases'
            // edits to the original line.
            line.OrderHeader.OrderDetails.Add(newLine);
            Db.SaveChanges();
            return newLine;
        }

        /// <summary>
        /// Converts Available each lines to cases when the item has a positive case quantity and
        /// the line holds at least one case; any remainder moves to a new each line. With integer
        /// quantities and a case quantity of 12: 27 eaches become 2 cases plus a new line of 3
        /// eaches; 24 eaches become 2 cases with no new line; 10 eaches stay as they are.
        /// </summary>
        public void ConvertEachesToCases(int OrderId)
        {
            // ToList takes a snapshot, so lines that DuplicateOrderLine adds during the loop are
            // not visited. An unknown order id makes Find return null, and this line throws to the
            // caller outside the per-line try.
            var lines = Db.OrderHeaders.Find(OrderId).OrderDetails.Where(d => d.Status == OrderDetailStatus.Available).ToList();
            foreach (var detail in lines)
            {
                try
                {
                    if (detail.UnitOfMeasure == UOM.Each &&
                        detail.ItemMaster.CaseQuantity != null && detail.ItemMaster.CaseQuantity > 0 && detail.Quantity >= detail.ItemMaster.CaseQuantity)
                    {
                        // The total is kept before Quantity is divided, because the remainder must
                        // come from the original each count.
                        var totalInEaches = detail.Quantity;
                        detail.Quantity = detail.Quantity / detail.ItemMaster.CaseQuantity.Value;
                        detail.UnitOfMeasure = UOM.Case;
                        var extraEaches = totalInEaches % detail.ItemMaster.CaseQuantity.Value;
                        if (extraEaches > 0)
                        {
                            // The duplicate copies the line after it became a case line, so it
                            // starts with the case count. Find returns that same tracked entity,
                            // which is turned into the remainder each line here and saved below.
                            var newLine = DuplicateOrderLine(detail.Id);
                            var newLineDb = Db.OrderDetails.Find(newLine.Id);
                            newLineDb.UnitOfMeasure = UOM.Each;
                            newLineDb.Quantity = extraEaches;
                        }

                        Db.SaveChanges();
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Returns work in progress to available, unless a line is being picked right now, in which
        /// case nothing changes. Single throws for an unknown id. Available and InProcess lines
        /// lose their device; lines in other statuses stay as they are. The order is unlocked, and
        /// the host told, only when no line is Complete and the order is in no batch.
        /// </summary>
        public void ResetInProcess(int id)
        {
            var orderHeader = Db.OrderHeaders.Single(o => o.Id == id);
            if (orderHeader.OrderDetails.Any(d => d.PickActive)) return;
            
            foreach (
                var detail in orderHeader.OrderDetails.Where(od => od.Status == OrderDetailStatus.InProcess || od.Status == OrderDetailStatus.Available).ToList())
            {
                detail.DeviceId = null;
                detail.Status = OrderDetailStatus.Available;
                detail.PickActive = false;
            }

            if (orderHeader.OrderDetails.All(d => d.Status != OrderDetailStatus.Complete))
            {
                if (orderHeader.BatchId == null)
                {
                    orderHeader.OrderLock = false;
                    HostService.SendOrderLock(new OrderLock
                    {
                        LockStatus = orderHeader.OrderLock,
                        ReferenceNumber = orderHeader.OrderNumber
                    });
                }
            }

            // Only an InProcess header goes back to Available with its in-process time cleared.
            // Other header statuses are kept.
            if (orderHeader.OrderStatus == OrderStatus.InProcess)
            {
                orderHeader.OrderStatus = OrderStatus.Available;
                orderHeader.InProcessDateTime = null;
            }

            // The batch name is read on the calling thread; the logging thread uses only this
            // string for the batch.
            var batchName = orderHeader.BatchId == null ? null : orderHeader.Batch.Name;

            Db.SaveChanges();

            // Logged after the save on its own thread and context. CustomField5 is converted to
            // the site time zone and written as text, or left empty when it has no value.
            var threadInProcessReset = new Thread(() =>
            {
                try
                {
                    using (var masterServiceDb = new DataContext(site.ConnectionString))
                    {
                        var log = new HistoryLog
                        {
                            OrderNumber = orderHeader.OrderNumber,
                            DateTime1 =
                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            RecordDateTime =
                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Type = HistoryLogRecordType.ResetInProcess,
                            Batch = batchName,
                            Attributes = orderHeader.ExternalId,
                            CustomField1 = orderHeader.CustomField1,
                            CustomField2 = orderHeader.CustomField2,
                            CustomField3 = orderHeader.CustomField3,
                            CustomField4 = orderHeader.CustomField4,
                            CustomField5 = orderHeader.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone(orderHeader.CustomField5.Value, Settings).ToString()
                        };
                        masterServiceDb.HistoryLogs.Add(log);
                        masterServiceDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            threadInProcessReset.Start();
        }

        /// <summary>
        /// Takes an order out of its batch and resets its picks. An unknown id returns true with no
        /// change. A line being picked returns false at once. Otherwise the order loses its batch
        /// and compartment, and a ChaosVerify order also loses its cart type and flag.
        /// </summary>
        public bool RemoveFromBatch(int id)
        {
            var oh = Db.OrderHeaders.Find(id);
            if (oh != null)
            {
                if (oh.OrderDetails.Any(o => o.PickActive)) return false;
                var oldBatchName = (string) null;
                if (oh.BatchId != null)
                {
                    oldBatchName = oh.Batch.Name;
                }
                var batchId = oh.BatchId;
                oh.BatchId = null;
                oh.CartCompartmentId = null;
                if (oh.ChaosVerify)
                {
                    oh.CartTypeId = null;
                    oh.ChaosVerify = false;
                }

                // Only an Available order is unlocked and reported here. ResetPicks below unlocks
                // the order in any status and sends the lock status again.
                if (oh.OrderStatus == OrderStatus.Available)
                {
                    oh.OrderLock = false;
                    HostService.SendOrderLock(new OrderLock
                    {
                        LockStatus = oh.OrderLock,
                        ReferenceNumber = oh.OrderNumber
                    });
                }
                Db.SaveChanges();

                // ResetPicks finds BatchId already null on this tracked header and active picks
                // already ruled out, so it passes both early checks. Its result is ignored.
                ResetPicks(id);

                // The removal is logged with the batch name captured before the link was cleared.
                var threadRemoveFromBatch = new Thread(() =>
                {
                    try
                    {
                        using (var masterServiceDb = new DataContext(site.ConnectionString))
                        {
                            var log = new HistoryLog
                            {
                                OrderNumber = oh.OrderNumber,
                                DateTime1 =
                                    DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                RecordDateTime =
                                    DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Type = HistoryLogRecordType.RemoveFromBatch,
                                Batch = oldBatchName,
                                Attributes = oh.ExternalId
                            };
                            masterServiceDb.HistoryLogs.Add(log);
                            masterServiceDb.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });
                threadRemoveFromBatch.Start();

                // This part runs only for an order that had a batch, and tries to close that
                // batch. The batch is loaded in a fresh context. If any remaining order has a line
                // being picked, false is returned, even though this order has already been removed
                // and reset.
                if (batchId != null)
                {
                    using (var batchDb = new DataContext(site.ConnectionString))
                    {
                        if (
                            batchDb.Batches.Include("OrderHeaders")
                                .Include("OrderHeaders.OrderDetails")
                                .Include("OrderHeaders.OrderDetails.OrderDetailLotSerials")
                                .Include("OrderHeaders.OrderDetails.OrderDetailPicks")
                                .Include("OrderHeaders.OrderDetails.ItemMaster")
                                .Include("OrderHeaders.OrderDetails.PickLocation")
                                .First(b => b.Id == batchId)
                                .OrderHeaders.Any(h => h.OrderDetails.Any(d => d.PickActive)))
                        {
                            return false;
                        }
                    }
                    // A second fresh context loads the batch again. Any order not yet complete
                    // returns false and leaves the batch open, again after this order's removal.
                    using (var masterServiceDb = new DataContext(site.ConnectionString))
                    {
                        var cbatch =
                            masterServiceDb.Batches.Include("OrderHeaders")
                                .Include("OrderHeaders.OrderDetails")
                                .Include("OrderHeaders.OrderDetails.OrderDetailLotSerials")
                                .Include("OrderHeaders.OrderDetails.OrderDetailPicks")
                                .Include("OrderHeaders.OrderDetails.ItemMaster")
                                .Include("OrderHeaders.OrderDetails.PickLocation")
                                .First(b => b.Id == batchId);

                        if (cbatch.OrderHeaders.Any(o => o.OrderStatus != OrderStatus.Complete))
                        {
                            return false;
                        }

                        // Every remaining order is complete at this point, so this is true exactly
                        // when the batch still has orders. Example: an empty batch is closed with
                        // no message; a batch of three complete orders is closed and reported with
                        // three order entries.
                        var batchWasCompleted = cbatch.OrderHeaders.Any();

                        cbatch.Status = BatchStatus.Closed;

                        // Each order's lines become PickCompletes with the summed pick quantity
                        // and the first pick's user, and CompletedShort follows the same rule as
                        // in CompleteOrder. PickedDateTime here takes the server's local
                        // DateTime.Now without the site time zone conversion.
                        var orders = cbatch.OrderHeaders.Select(o => new OrderComplete
                        {
                            OrderNumber = o.OrderNumber,
                            Cart = o.OrderDetails.Any() && o.OrderDetails.First().CurrentCart != null ? o.OrderDetails.First().CurrentCart.Label : null,
                            BatchName = cbatch.Name,
                            CartCompartment = o.CartCompartment == null ? null : o.CartCompartment.CompartmentName,
                            CartType = o.CartType == null ? null : o.CartType.Name,
                            HostId = o.ExternalId,
                            SystemDefinedField = o.SystemDefinedField,
                            CompletedShort =
                                o.OrderDetails.Any(
                                    odetail =>
                                        odetail.Quantity >
                                        odetail.OrderDetailPicks.Sum(odp => odp.Quantity)),
                            Host = o.ECommerceShop,
                            CustomField1 = o.CustomField1,
                            CustomField2 = o.CustomField2,
                            CustomField3 = o.CustomField3,
                            CustomField4 = o.CustomField4,
                            CustomField5 = o.CustomField5,
                            PickCompletes =  o.OrderDetails != null ? o.OrderDetails.Select(d => new PickComplete
                            {
                                LineNumber = d.LineNumber,
                                ItemNumber = d.ItemMaster != null ? d.ItemMaster.ItemNumber : null,
                                LineNote = d.Notes,
                                HostId = d.HostId,
                                OrderNumber = d.OrderHeader.OrderNumber,
                                PickLocation = d.PickLocation != null ? d.PickLocation.Name : null,
                                PickedDateTime = DateTime.Now,
                                Quantity = d.OrderDetailPicks.Sum(odp => odp.Quantity),
                                CartLabel = d.CurrentCartId == null ? null : d.CurrentCart.Label,
                                HasOverflow = d.HasOverflow,
                                UserId = d.OrderDetailPicks.Count > 0 && d.OrderDetailPicks.First().User != null ? d.OrderDetailPicks.First().User.UserName : null,
                                BatchName = cbatch.Name,
                                CartCompartment = o.CartCompartment == null ? null : o.CartCompartment.CompartmentName,
                                CartType = o.CartType == null ? null : o.CartType.Name,
                                Details = d.OrderDetailLotSerials
                                .Select(odl => new PickCompleteDetail
                                {
                                    LotNumber = odl.LotNumber,
                                    DetailQuantity = odl.Quantity,
                                    SerialNumber = odl.SerialNumber
                                }).ToList(),
                                Device = ""
                            }).ToList() : null
                        }).ToList();

                        if (batchWasCompleted)
                        {
                            var batchComplete = new BatchComplete
                            {
                                BatchNumber = cbatch.Name,
                                CreateDateTime = cbatch.CreateDateTime,
                                CompletedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                Notes = cbatch.Notes,
                                Zone = cbatch.Zone != null ? cbatch.Zone.Name : "",
                                Orders = orders
                            };
                            // The batch-complete history row takes its cart label from the first
                            // line of the first order, or empty when there is none. It is written
                            // on its own thread while the message goes to the host.
                            var threadOrderRemoveFromBatchComplete = new Thread(() =>
                            {
                                try
                                {
                                    using (var historyLogDb = new DataContext(site.ConnectionString))
                                    {
                                        Cart cart = null;
                                        if (cbatch.OrderHeaders.Any() && cbatch.OrderHeaders.First().OrderDetails.Any())
                                        {
                                            cart = cbatch.OrderHeaders.First().OrderDetails.First().CurrentCart;
                                        }
                                        var log = new HistoryLog
                                        {
                                            Batch = batchComplete.BatchNumber ?? null,
                                            DateTime1 =
                                                batchComplete.CompletedDateTime,
                                            RecordDateTime =
                                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                            Type = HistoryLogRecordType.BatchComplete,
                                            Device = "",
                                            User = "",
                                            CartLabel = cart == null ? "" : cart.Label
                                        };
                                        historyLogDb.HistoryLogs.Add(log);
                                        historyLogDb.SaveChanges();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Trace.TraceError(ex.ToString());
                                }
                            });
                            threadOrderRemoveFromBatchComplete.Start();
                            HostService.SendBatchComplete(batchComplete);
                        }

                        // Saves the Closed status on every path that gets here, including an empty
                        // batch that sent nothing.
                        masterServiceDb.SaveChanges();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Clears all pick progress on an unbatched order. A batched order, or one with a line
        /// being picked, returns false unchanged; Single throws for an unknown id. The header
        /// returns to Available, unlocked, unpacked and unverified, with its times cleared. Every
        /// line loses its cart, device and verification, and its picks and lot/serial records are
        /// removed.
        /// </summary>
        public bool ResetPicks(int id)
        {
            var orderHeader = Db.OrderHeaders.Single(o => o.Id == id);
            if (orderHeader.BatchId != null) return false;
            if (orderHeader.OrderDetails.Any(d => d.PickActive)) return false;
            Logger.Debug("ResetPicks - Order: {0}", orderHeader.OrderNumber);
            

            orderHeader.OrderStatus = OrderStatus.Available;
            orderHeader.CompletedDateTime = null;
            orderHeader.InProcessDateTime = null;
            orderHeader.OrderLock = false;
            orderHeader.IsPacked = false;
            orderHeader.IsVerified = false;

            foreach (var detail in orderHeader.OrderDetails)
            {
                detail.CurrentCartId = null;
                detail.DeviceId = null;

                detail.Status = OrderDetailStatus.Available;
                detail.VerifyStatus = OrderDetailVerifyStatus.Unverified;
                detail.VerifiedUserId = null;
                // Each collection is copied first, so the removals do not alter the collection
                // being walked. The rows are deleted at the SaveChanges below.
                detail.OrderDetailPicks.ToList()
                    .ForEach(odp => Db.OrderDetailPicks.Remove(odp));
                detail.OrderDetailLotSerials.ToList().
                    ForEach(odl => Db.OrderDetailLotSerials.Remove(odl));
                detail.PickActive = false;
            }


            // The log thread starts before the shipping box delete and the save. Unlike the
            // in-process reset log, it sets no DateTime1.
            var threadResetPicks = new Thread(() =>
            {
                try
                {
                    using (var masterServiceDb = new DataContext(site.ConnectionString))
                    {
                        var log = new HistoryLog
                        {
                            OrderNumber = orderHeader.OrderNumber,
                            Batch = orderHeader.Batch == null ? null : orderHeader.Batch.Name,
                            RecordDateTime =
                                DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Type = HistoryLogRecordType.ResetPicks,
                            Attributes = orderHeader.ExternalId,
                            CustomField1 = orderHeader.CustomField1,
                            CustomField2 = orderHeader.CustomField2,
                            CustomField3 = orderHeader.CustomField3,
                            CustomField4 = orderHeader.CustomField4,
                            CustomField5 = orderHeader.CustomField5 == null ? "" : DateTimeHelper.ConvertToTimeZone(orderHeader.CustomField5.Value, Settings).ToString()
                        };
                        masterServiceDb.HistoryLogs.Add(log);
                        masterServiceDb.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            });
            threadResetPicks.Start();

            // This bulk Delete from EntityFramework.Extensions runs as its own statement at once,
            // before SaveChanges writes the header, line and pick changes.
            Db.ShippingBoxes.Where(sb => sb.OrderHeaderId == orderHeader.Id).Delete();
            Db.SaveChanges();

            // Tells the host after the save that the order is unlocked, since OrderLock was set to
            // false above.
            HostService.SendOrderLock(new OrderLock
            {
                LockStatus = orderHeader.OrderLock,
                ReferenceNumber = orderHeader.OrderNumber
            });

            return true;
        }
    }
}

/*
 * Marks an order complete once every line on it has at least one pick, then does the same for the
 * order's batch, and reports each completion to the host. CheckOrderAndBatchComplete saves the new
 * status first, then builds an OrderComplete or BatchComplete payload from the order's lines,
 * picks and lot/serial rows. While the payload is built, a separate thread writes a HistoryLog
 * row, and then HostService sends the payload. CheckOrder resolves a scanned value to an order
 * number. DataContractSerialization copies an object by serializing it and reading it back.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.PushApiModels;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        #region Picking functions
        /// <summary>
        /// Runs the order check and then the batch check, in that order, both inside one
        /// DataContext. The status guards are the only thing that stops a repeat report: an order
        /// already Complete or a batch already Closed is not changed or reported again. An unknown
        /// orderDetailId returns without doing anything.
        /// </summary>
        private void CheckOrderAndBatchComplete(int orderDetailId, string user = null,
            string device = null)
        {
            using (var db = new DataContext(site.ConnectionString))
            {
                // Find looks in the context's tracked entities before it queries, and it returns
                // null when no row has this key.
                var orderDetail = db.OrderDetails.Find(orderDetailId);

                if (orderDetail == null) return;

                // The flag starts true, so an order with no lines would count as complete. The
                // Count > 0 test below rules that case out.
                bool complete = true;
                var orderHeader =
                    db.OrderHeaders.Include("OrderDetails")
                        .Include("OrderDetails.OrderDetailLotSerials")
                        .FirstOrDefault(o => o.Id == orderDetail.OrderHeaderId);

                // Copies the lines into a list so the loop and the count test read the same
                // snapshot.
                var orderDetails = orderHeader.OrderDetails.ToList();

                foreach (var item in orderDetails)
                {
                    // A line counts as done once it has any pick, whatever the quantity. So a line
                    // ordered 5 with one pick of 1 passes, and the CompletedShort flag below
                    // reports the gap.
                    if (item.OrderDetailPicks.Count == 0)
                    {
                        complete = false;
                        break;
                    }
                }

                // The cart is taken from the first line and read before the status changes. The
                // history threads capture this value for CartLabel, and an empty label is written
                // when the line has no cart.
                var cart = orderHeader.OrderDetails.First().CurrentCart;

                // The OrderStatus check keeps a second call for the same order, for example after
                // another line is picked, from sending the completion again.
                if (complete && orderDetails.Count > 0 && orderHeader.OrderStatus != OrderStatus.Complete)
                {
                    Logger.Debug("All lines are complete, setting header to complete");
                    orderHeader.OrderStatus = OrderStatus.Complete;
                    // The completed time comes from UTC converted with Settings, and the order
                    // history row reuses it as DateTime1.
                    orderHeader.CompletedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow,Settings);
                    // The status is saved before anything is sent, so the guard above holds even
                    // if building or sending the payload throws later.
                    db.SaveChanges();
                    //--------------- Send Order Complete to Host API --------------//
                    var orderComplete = new OrderComplete
                    {
                        OrderNumber = orderHeader.OrderNumber,
                        Cart = orderHeader.OrderDetails.First().CurrentCart != null
                            ? orderHeader.OrderDetails.First().CurrentCart.Label
                            : null,
                        BatchName = orderHeader.Batch != null ? orderHeader.Batch.Name : null,
                        CartCompartment =
                            orderHeader.CartCompartment != null ? orderHeader.CartCompartment.CompartmentName : null,
                        CartType = orderHeader.CartType != null ? orderHeader.CartType.Name : null,
                        PickCompletes = new List<PickComplete>(),
                        HostId = orderHeader.ExternalId,
                        SystemDefinedField = orderHeader.SystemDefinedField,
                        CompletedShort =
                            orderHeader.OrderDetails.Any(
                                odetail =>
                                    odetail.Quantity > odetail.OrderDetailPicks.Sum(odp => odp.Quantity)),
                        Host = orderHeader.ECommerceShop,
                        CustomField1 = orderHeader.CustomField1,
                        CustomField2 = orderHeader.CustomField2,
                        CustomField3 = orderHeader.CustomField3,
                        CustomField4 = orderHeader.CustomField4,
                        CustomField5 = orderHeader.CustomField5
                    };

                    // The history row is written on its own thread with a second DataContext, db2,
                    // because an Entity Framework context must not be used by two threads at once.
                    // The thread is not joined, so the row may be saved before or after the host
                    // send. Any exception is written to Trace and does not reach the caller.
                    Thread historyTh = new Thread(() =>
                    {
                        try
                        {
                            using (var db2 = new DataContext(site.ConnectionString))
                            {
                                var ol = new HistoryLog
                                {
                                    OrderNumber = orderComplete.OrderNumber,
                                    Batch = orderComplete.BatchName ?? null,
                                    DateTime1 = orderHeader.CompletedDateTime,
                                    RecordDateTime =
                                        DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                    Type = HistoryLogRecordType.OrderComplete,
                                    Device = device,
                                    User = user,
                                    CartLabel = cart != null ? cart.Label : "",
                                    CustomField1 = orderComplete.CustomField1,
                                    CustomField2 = orderComplete.CustomField2,
                                    CustomField3 = orderComplete.CustomField3,
                                    CustomField4 = orderComplete.CustomField4,
                                    CustomField5 = orderComplete.CustomField5.ToString(),
                                    Attributes = orderComplete.HostId

                                };
                                // The history row takes its order number, custom fields and host
                                // id from the payload, not from the entity. HostId goes into
                                // Attributes.
                                db2.HistoryLogs.Add(ol);
                                db2.SaveChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is only traced, so a lost history row does not block
                            // completing the order or sending to the host.
                            System.Diagnostics.Trace.TraceError(ex.ToString());
                        }
                    });

                    historyTh.Start();


                    // Adds one PickComplete per line. Quantity is the sum of that line's pick
                    // quantities, for example picks of 2 and 3 give 5. UserId is the user of the
                    // first pick, and Details lists the line's lot and serial rows with their
                    // quantities.
                    foreach (var detail in orderHeader.OrderDetails)
                    {

                        var pickcomplete = new PickComplete
                        {
                            LineNumber = detail.LineNumber,
                            ItemNumber = detail.ItemMaster.ItemNumber,
                            LineNote = detail.Notes,
                            HostId = detail.HostId,
                            OrderNumber = detail.OrderHeader.OrderNumber,
                            PickLocation = detail.PickLocation.Name,
                            PickedDateTime = detail.OrderDetailPicks.First(dp => dp.OrderDetailId == detail.Id) != null ? detail.OrderDetailPicks.First(dp => dp.OrderDetailId == detail.Id).PickedDateTime
                                : DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Quantity = detail.OrderDetailPicks.Sum(odp => odp.Quantity),
                            UOM = detail.UnitOfMeasure,
                            CartLabel = detail.CurrentCartId != null ? detail.CurrentCart.Label : null,
                            HasOverflow = detail.HasOverflow,
                            UserId =
                                detail.OrderDetailPicks.Count > 0 &&
                                detail.OrderDetailPicks.First().User != null
                                    ? detail.OrderDetailPicks.First().User.UserName
                                    : null,
                            BatchName = orderHeader.Batch != null ? orderHeader.Batch.Name : null,
                            CartCompartment =
                                orderHeader.CartCompartment != null
                                    ? orderHeader.CartCompartment.CompartmentName
                                    : null,
                            CartType = orderHeader.CartType != null ? orderHeader.CartType.Name : null,
                            Details = detail.OrderDetailLotSerials.Select(odl => new PickCompleteDetail
                            {
                                LotNumber = odl.LotNumber,
                                DetailQuantity = odl.Quantity,
                                SerialNumber = odl.SerialNumber
                            }).ToList(),
                            Device = device
                        };

                        // Lines are added in the same order that orderHeader.OrderDetails
                        // enumerates them.
                        orderComplete.PickCompletes.Add(pickcomplete);
                    }
                    // Saves whatever the context is tracking at this point, before the payload
                    // goes to the host.
                    db.SaveChanges();
                    // Sends the whole order, with all its pick lines, in a single call.
                    HostService.SendOrderComplete(orderComplete);
                    //----------------- Send Order Complete (END) ------------------//
                }

                // This runs whether or not the order block above ran. An order that was already
                // Complete can therefore still close its batch when this call arrives.
                if (orderHeader.Batch != null)
                {
                    bool batchComplete = true;
                    var batch = orderHeader.Batch;

                    // Flattens the lines of every order in the batch. For example, orders A with 2
                    // lines and B with 1 line give 3 lines. If B's line has no picks, the batch
                    // stays open.
                    List<OrderDetail> batchDetails = batch.OrderHeaders.SelectMany(h => h.OrderDetails).ToList();

                    foreach (var item in batchDetails)
                    {
                        if (item.OrderDetailPicks.Count == 0)
                        {
                            batchComplete = false;
                            break;
                        }
                    }

                    // The checks mirror the order check: every line has a pick, the batch has at
                    // least one line, and the batch is not already Closed. The Closed status is
                    // what stops a batch from being reported twice.
                    if (batchComplete && batchDetails.Count > 0 && batch.Status != BatchStatus.Closed)
                    {
                        // The debug text is the same as the order message, even though this branch
                        // closes the batch.
                        Logger.Debug("All lines are complete, setting header to complete");
                        batch.Status = BatchStatus.Closed;
                        // Closed is saved before the payload is built, so a later call sees Closed
                        // and skips this block even if sending fails.
                        db.SaveChanges();

                        //--------------- Send Order Complete to Host API --------------//

                        List<OrderComplete> orders = batch.OrderHeaders.Select(o => new OrderComplete
                        {
                            OrderNumber = o.OrderNumber,
                            Cart = o.OrderDetails.Any() && o.OrderDetails.First().CurrentCart != null ? o.OrderDetails.First().CurrentCart.Label : null,
                            BatchName = o.Batch != null ? o.Batch.Name : null,
                            CartCompartment = o.CartCompartment != null ? o.CartCompartment.CompartmentName : null,
                            CartType = o.CartType != null ? o.CartType.Name : null,
                            HostId = o.ExternalId,
                            SystemDefinedField = o.SystemDefinedField,
                            CompletedShort =
                                o.OrderDetails.Any(
                                    odetail => odetail.Quantity > odetail.OrderDetailPicks.Sum(odp => odp.Quantity)),
                            Host = o.ECommerceShop,
                            CustomField1 = o.CustomField1,
                            CustomField2 = o.CustomField2,
                            CustomField3 = o.CustomField3,
                            CustomField4 = o.CustomField4,
                            CustomField5 = o.CustomField5,
                            PickCompletes =
                                o.OrderDetails.Select(d => new PickComplete
                                {
                                    LineNumber = d.LineNumber,
                                    ItemNumber = d.ItemMaster.ItemNumber,
                                    LineNote = d.Notes,
                                    HostId = d.HostId,
                                    OrderNumber = d.OrderHeader.OrderNumber,
                                    PickLocation = d.PickLocation.Name,
                                    PickedDateTime = d.OrderDetailPicks.First(dp => dp.OrderDetailId == d.Id) != null ? d.OrderDetailPicks.First(dp => dp.OrderDetailId == d.Id).PickedDateTime
                                        : DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                    Quantity = d.OrderDetailPicks.Sum(odp => odp.Quantity),
                                    UOM = d.UnitOfMeasure,
                                    CartLabel = d.CurrentCartId != null ? d.CurrentCart.Label : null,
                                    HasOverflow = d.HasOverflow,
                                    UserId =
                                        d.OrderDetailPicks.Count > 0 && d.OrderDetailPicks.First().User != null
                                            ? d.OrderDetailPicks.First().User.UserName
                                            : null,
                                    BatchName = o.Batch != null ? o.Batch.Name : null,
                                    CartCompartment =
                                        o.CartCompartment != null ? o.CartCompartment.CompartmentName : null,
                                    CartType = o.CartType != null ? o.CartType.Name : null,
                                    Details =
                                        d.OrderDetailLotSerials.Select(odl => new PickCompleteDetail
                                        {
                                            LotNumber = odl.LotNumber,
                                            DetailQuantity = odl.Quantity,
                                            SerialNumber = odl.SerialNumber
                                        }).ToList(),
                                    Device = device
                                }).ToList()
                        }).ToList();

                        // Each order in the batch is rebuilt as a full OrderComplete, with the
                        // same fields as the single-order payload. The batch payload's completed
                        // time is taken now, not from the orders, and Zone is an empty string when
                        // the batch has no zone.
                        var batchCompleted = new BatchComplete
                        {
                            BatchNumber = batch.Name,
                            CreateDateTime = batch.CreateDateTime,
                            CompletedDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            Notes = batch.Notes,
                            Zone = batch.Zone != null ? batch.Zone.Name : "",
                            Orders = orders
                        };

                        // The batch history row has no order number. It uses the cart from the
                        // order that triggered this call. It is written on its own thread and
                        // context, and failures are traced the same way as for the order row.
                        Thread historyTh = new Thread(() =>
                        {
                            try
                            {
                                using (var db2 = new DataContext(site.ConnectionString))
                                {
                                    var ol = new HistoryLog
                                    {
                                        Batch = batchCompleted.BatchNumber ?? null,
                                        DateTime1 = batchCompleted.CompletedDateTime,
                                        RecordDateTime =
                                            DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                                        Type = HistoryLogRecordType.BatchComplete,
                                        Device = device,
                                        User = user,
                                        CartLabel = cart != null ? cart.Label : ""
                                    };
                                    db2.HistoryLogs.Add(ol);
                                    db2.SaveChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                                // The error only goes to Trace, so the batch completion still goes
                                // to the host.
                                System.Diagnostics.Trace.TraceError(ex.ToString());
                            }
                        });

                        historyTh.Start();

                        // The batch is sent after the thread starts and does not wait for the
                        // history row to save.
                        HostService.SendBatchComplete(batchCompleted);
                        //----------------- Send Order Complete (END) ------------------//
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Tries the scanned text in a fixed order: first as an order number, then as an external
        /// id, then as a barcode. It returns the order number of the first match, or an empty
        /// string when none match. For example, a scan that equals only an order's ExternalId
        /// returns that order's OrderNumber. This method uses the controller's shared Db, not a new
        /// context.
        /// </summary>
        private string CheckOrder(string scanData)
        {

            var orderNumber = "";

            OrderHeader order = Db.OrderHeaders.FirstOrDefault(o => o.OrderNumber == scanData);
            if (order != null)
            {
                orderNumber = order.OrderNumber;
            }
            else
            {
                // Reached only when no order number matched, so a value that is an order number on
                // one order and an external id on another resolves to the first order.
                order = Db.OrderHeaders.FirstOrDefault(o => o.ExternalId == scanData);
                if (order != null)
                {
                    orderNumber = order.OrderNumber;
                }
                else
                {
                    order = Db.OrderHeaders.FirstOrDefault(o => o.Barcode == scanData);
                    if (order != null)
                    {
                        orderNumber = order.OrderNumber;
                    }
                }
            }
            return orderNumber;
        }

        /// <summary>
        /// Makes a deep copy by writing the object with DataContractSerializer into memory and
        /// reading it back. The serializer is built from obj.GetType(), so a derived type is copied
        /// as itself, not as T. A null argument throws at GetType.
        /// </summary>
        private static T DataContractSerialization<T>(T obj)
        {
            var settings = new System.Runtime.Serialization.DataContractSerializer(obj.GetType());
            var ms = new MemoryStream();
            settings.WriteObject(ms, obj);
            // The stream must be rewound to the start after writing, or ReadObject would begin at
            // the end and find nothing to read.
            ms.Position = 0;
            return (T)settings.ReadObject(ms);
        }
    }
}

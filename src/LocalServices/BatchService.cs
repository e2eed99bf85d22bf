/*
 * Builds picking batches from order headers and keeps each batch's status in step with its orders.
 * The constructor picks a site from the master database by request host and opens the data context
 * on that site's connection string, and every other method works through that context.
 * AssignToBatch splits a list of header ids into cart-sized groups and passes each group to Batch
 * or BatchPackOne. Those two create a named batch, give each unbatched order a cart compartment,
 * lock the order through HostService and can put its details in process on a device, then set the
 * batch status through CheckBatchStatus. AddOrdersToBatch fills the free compartments of an
 * existing batch.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using System.Web;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Services;

namespace TabletDirector.LocalServices
{
    public class BatchService : IBatchService
    {
        /// <summary>
        /// Both formats pad the batch's database Id to at least three digits, so Id 7 gives
        /// "BATCH007" or "PACKONE007" and Id 1234 gives "BATCH1234".
        /// </summary>
        private const string BatchNameFormat = "BATCH{0:000}";
        private const string PackOneBatchNameFormat = "PACKONE{0:000}";

        private ILoggerService Logger { get; set; }
        private DataContext Db { get; set; }
        private IHttpContextWrapper RequestContext { get; set; }

        public HostService HostService { get; set; }

        public BatchService(ILoggerService logger, DataContext db, IHttpContextWrapper requestContext, HostService hostService)
        {
            Logger = logger;
            RequestContext = requestContext;
            this.HostService = hostService;
            // Try to load the connection string from the hostname (production)
            var hostName = RequestContext.Request.Url.Host;
            var master = new MasterDataContext();
            Site site;
            // With several sites, the one whose HostName equals the request host is used;
            // otherwise the first row is taken without checking the host.
            if (master.Sites.Count() > 1)
            {
                site = master.Sites.FirstOrDefault(s => s.HostName == hostName);

                // An unknown host ends the request here with status 500 and no body, and the
                // constructor returns before Db is assigned.
                if (site == null)
                {
                    System.Web.HttpContext.Current.Response.StatusCode = 500;
                    System.Web.HttpContext.Current.Response.StatusDescription = string.Format("This site [{0}] is not yet setup.  Contact your support administrator.", hostName);
                    System.Web.HttpContext.Current.Response.SuppressContent = true;
                    System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            else
            {
                site = master.Sites.FirstOrDefault();
            }
            // A standalone site takes its connection string from the "DataContext" entry in the
            // application config; the change is made only on the loaded entity, and
            // master.SaveChanges is never called here.
            if (site.IsStandalone)
            {
                // Use the site directly
                site.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DataContext"].ConnectionString;
            }
            Db = new DataContext(site.ConnectionString);
        }

        /// <summary>
        /// Inserts a held batch and returns it with its database Id and final name set.
        /// </summary>
        public Batch CreateNewBatch(bool isInProcess = false)
        {
            Logger.Debug("CreateNewBatch");
            // Sequence is one above the current highest, or 1 when the table is empty because
            // DefaultIfEmpty supplies 0.
            int id = Db.Batches.Select(b => b.Sequence).DefaultIfEmpty(0).Max() + 1;
            // CreateDateTime is the server clock converted to the time zone named by the first
            // AppSettings row; FindSystemTimeZoneById throws if that name is not a known zone.
            var newBatch = new Batch()
            {
                Name = "TEMPBATCH",
                Sequence = id,
                Status = BatchStatus.Hold,
                CreateDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Db.AppSettings.First().TimeZone))
            };
            Db.Batches.Add(newBatch);
            // The first save makes the database assign Id; the name is built from that Id, so a
            // second save is needed.
            Db.SaveChanges();
            Logger.Debug("TEMPBATCH created with id: {0}", newBatch.Id);

            newBatch.Name = string.Format(BatchNameFormat, newBatch.Id);
            Db.SaveChanges();
            Logger.Debug("Renamed batch to: {0}", newBatch.Name);

            return newBatch;
        }
        /// <summary>
        /// Works like CreateNewBatch but names the batch with PackOneBatchNameFormat; both methods
        /// read the maximum Sequence over all batches, so they share one counter.
        /// </summary>
        public Batch CreateNewPackOneBatch(bool isInProcess = false)
        {
            Logger.Debug("CreateNewBatch");
            int id = Db.Batches.Select(b => b.Sequence).DefaultIfEmpty(0).Max() + 1;
            var newBatch = new Batch()
            {
                Name = "TEMPBATCH",
                Sequence = id,
                Status = BatchStatus.Hold,
                CreateDateTime = TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(Db.AppSettings.First().TimeZone))
            };
            Db.Batches.Add(newBatch);
            Db.SaveChanges();
            Logger.Debug("TEMPBATCH created with id: {0}", newBatch.Id);

            newBatch.Name = string.Format(PackOneBatchNameFormat, newBatch.Id);
            Db.SaveChanges();
            Logger.Debug("Renamed batch to: {0}", newBatch.Name);

            return newBatch;
        }


        /// <summary>
        /// AssignToBatch
        /// </summary>
        /// <param name="orderHeaderIds"></param>
        /// <param name="deviceId"></param>
        /// <param name="packOne"></param>
        /// <returns></returns>
        public int AssignToBatch(IList<int> orderHeaderIds, int? deviceId, bool packOne = false)
        {
            // An empty list returns 0 batches without touching the database.
            if (orderHeaderIds.Count < 1)
            {
                return 0;
            }
            // The first header's cart type sets the group size and compartment order for every
            // batch made here; the cart types of the other headers are not checked.
            var sampleHeader = Db.OrderHeaders.Find(orderHeaderIds.First());
            int maxCarts = sampleHeader.CartType.CartCompartments.Count;
            // Batch count is the ceiling of ids over compartments: 10 ids with 4 compartments
            // gives 10 / 4 = 2, the remainder 2 adds one, so 3 batches holding 4, 4 and 2.
            int numOfBatches = orderHeaderIds.Count / maxCarts;

            IOrderedEnumerable<CartCompartment> orderedCompartments = sampleHeader.CartType.CartCompartments.OrderBy(c => c.Sequence);
            if (!packOne)
            {
                if (orderHeaderIds.Count % maxCarts > 0)
                {
                    numOfBatches++;
                }
                if (numOfBatches == 0)
                {
                    numOfBatches++;
                }

                // Each pass takes the first maxCarts ids still in the list and then removes them,
                // so the caller's list is emptied as batches are made and must be modifiable.
                for (int i=0;i < numOfBatches;i++)
                {
                    var headerIdsForBatch = orderHeaderIds.Take(maxCarts).ToList();
                    Batch(headerIdsForBatch, deviceId, orderedCompartments);
                    foreach (int headerId in headerIdsForBatch)
                    {
                        orderHeaderIds.Remove(headerId);
                    }
                }
            }
            else
            {
                if (orderHeaderIds.Count % maxCarts > 0)
                {
                    numOfBatches++;
                }
                if (numOfBatches == 0)
                {
                    numOfBatches++;
                }

                for (int i = 0; i < numOfBatches; i++)
                {
                    var headerIdsForBatch = orderHeaderIds.Take(maxCarts).ToList();
                    // This branch differs from the one above only in calling BatchPackOne.
                    BatchPackOne(headerIdsForBatch, deviceId, orderedCompartments);
                    foreach (int headerId in headerIdsForBatch)
                    {
                        orderHeaderIds.Remove(headerId);
                    }
                }
            }

            // The count includes every batch created, even one whose orders were all already in a
            // batch.
            return numOfBatches;
        }

        /// <summary>
        /// Creates one batch for up to a cart's worth of headers and assigns them in the order
        /// given by orderHeaderIds.
        /// </summary>
        private void Batch(IEnumerable<int> orderHeaderIds, int? deviceId, IEnumerable<CartCompartment> compartments)
        {
            var orderHeaders = Db.OrderHeaders
                .Include(oh => oh.OrderDetails)
                .Include(oh => oh.Batch)
                .Where(oh => orderHeaderIds.Contains(oh.Id))
                .ToList();

            var batch = CreateNewBatch(deviceId.HasValue);
            var compartmentNum = 0;
            // Looping over the ids rather than the loaded headers keeps compartment order matching
            // the caller's order; headers already in a batch are skipped and use no compartment,
            // so later headers move up.
            foreach (var id in orderHeaderIds)
            {
                var orderHeader = orderHeaders.Find(oh => oh.Id == id);
                if (orderHeader.BatchId == null || orderHeader.Batch == null)
                {
                    orderHeader.ChaosVerify = false;
                    var compartment = compartments.ElementAt(compartmentNum);
                    orderHeader.BatchId = batch.Id;
                    orderHeader.CartCompartmentId = compartment.Id;
                    orderHeader.OrderLock = true;

                    // The lock goes to the host once for each order, before any of these changes
                    // are saved.
                    HostService.SendOrderLock(new OrderLock() { LockStatus = orderHeader.OrderLock, ReferenceNumber = orderHeader.OrderNumber });

                    if (deviceId.HasValue)
                    {
                        orderHeader.OrderDetails.ToList().ForEach(od =>
                        {
                            // Complete and Packed details keep their device and status; all other
                            // details move to InProcess on the given device.
                            if (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed)
                            {
                                od.DeviceId = deviceId;
                                od.Status = OrderDetailStatus.InProcess;
                            }
                        });
                        
                        if (orderHeader.OrderStatus == OrderStatus.Unassigned)
                        {
                            orderHeader.OrderStatus = OrderStatus.InProcess;
                        }
                    }
                    compartmentNum++;
                }
            }
            // Zone and area come from the first header as returned by the query, which need not be
            // the first id passed in.
            var firstOrder = orderHeaders.First();
            batch.ZoneId = firstOrder.ZoneId;
            batch.AreaId = firstOrder.AreaId;
            // The first save stores the assignments and the second stores the status set by
            // CheckBatchStatus.
            Db.SaveChanges();
            CheckBatchStatus(batch, orderHeaders, deviceId.HasValue);
            Db.SaveChanges();
        }
        /// <summary>
        /// Same steps as Batch, except the batch gets a PACKONE name and each assigned order gets
        /// ChaosVerify true rather than false.
        /// </summary>
        private void BatchPackOne(IEnumerable<int> orderHeaderIds, int? deviceId, IEnumerable<CartCompartment> compartments)
        {
            var orderHeaders = Db.OrderHeaders
                .Include(oh => oh.OrderDetails)
                .Include(oh => oh.Batch)
                .Where(oh => orderHeaderIds.Contains(oh.Id))
                .ToList();

            var batch = CreateNewPackOneBatch(deviceId.HasValue);
            var compartmentNum = 0;
            foreach (var id in orderHeaderIds)
            {
                var orderHeader = orderHeaders.Find(oh => oh.Id == id);
                if (orderHeader.BatchId == null || orderHeader.Batch == null)
                {
                    orderHeader.ChaosVerify = true;
                    var compartment = compartments.ElementAt(compartmentNum);
                    orderHeader.BatchId = batch.Id;
                    orderHeader.CartCompartmentId = compartment.Id;
                    orderHeader.OrderLock = true;

                    HostService.SendOrderLock(new OrderLock() { LockStatus = orderHeader.OrderLock, ReferenceNumber = orderHeader.OrderNumber });

                    if (deviceId.HasValue)
                    {
                        orderHeader.OrderDetails.ToList().ForEach(od =>
                        {
                            if (od.Status != OrderDetailStatus.Complete && od.Status != OrderDetailStatus.Packed)
                            {
                                od.DeviceId = deviceId;
                                od.Status = OrderDetailStatus.InProcess;
                            }
                        });

                        if (orderHeader.OrderStatus == OrderStatus.Unassigned)
                        {
                            orderHeader.OrderStatus = OrderStatus.InProcess;
                        }
                    }
                    compartmentNum++;
                }
            }
            var firstOrder = orderHeaders.First();
            batch.ZoneId = firstOrder.ZoneId;
            batch.AreaId = firstOrder.AreaId;
            Db.SaveChanges();
            CheckBatchStatus(batch, orderHeaders, deviceId.HasValue);
            Db.SaveChanges();
        }


        /// <summary>
        /// Reads the orders from the batch's own collection; it does not save, so the caller must
        /// call SaveChanges.
        /// </summary>
        public void CheckBatchStatus(Batch batch, bool isAssigned)
        {
            CheckBatchStatus(batch, batch.OrderHeaders.ToList(), isAssigned);
        }

        /// <summary>
        /// Any Hold order gives Hold; otherwise any InProcess order or isAssigned true gives
        /// InProcess; otherwise Available. For example, orders InProcess and Unassigned with
        /// isAssigned false give InProcess, and all Unassigned with false give Available.
        /// </summary>
        private void CheckBatchStatus(Batch batch, List<OrderHeader> orders, bool isAssigned)
        {
            var onHold = false;
            bool hasInProcess = false;

            foreach (var order in orders)
            {
                if (order.OrderStatus == OrderStatus.Hold)
                {
                    onHold = true;
                }
                if (order.OrderStatus == OrderStatus.InProcess && !hasInProcess)
                {
                    hasInProcess = true;
                }
                // The loop stops at the first Hold order, since Hold outranks every other outcome.
                if (onHold)
                {
                    break;
                }
            }
            if (hasInProcess)
            {
                isAssigned = true;
            }

            if (onHold)
            {
                batch.Status = BatchStatus.Hold;
            }
            // The single & evaluates both operands, but for these two bools the result is the same
            // as &&.
            if (!onHold & isAssigned)
            {
                batch.Status = BatchStatus.InProcess;
            }
            if (!onHold && !isAssigned)
            {
                batch.Status = BatchStatus.Available;
            }
        }


        /// <summary>
        /// Returns true only when the batch has room for every requested id; when it returns false
        /// nothing has been changed.
        /// </summary>
        public bool AddOrdersToBatch(IEnumerable<int> orderHeaderIds, int batchId, bool isPackOne)
        {
            var batch = Db.Batches.Find(batchId);

            // Get the cart type
            var cartType = batch.OrderHeaders.FirstOrDefault() ?? Db.OrderHeaders.Find(orderHeaderIds.FirstOrDefault());
            // cartType holds an order header, taken from the batch if it has any, else from the
            // first requested id; without one, or without its cart type, nothing is added.
            if (cartType == null || cartType.CartType == null)
            {
                return false;
            }
            int maxCarts = cartType.CartType.CartCompartments.Count;

            // Get available cart compartments
            if (batch.OrderHeaders.Count < maxCarts)
            {
                // For example, 6 compartments with 4 used leaves 2, so a request for 2 ids is
                // accepted and one for 3 is refused.
                int availableCarts = maxCarts - batch.OrderHeaders.Count;
                if (orderHeaderIds.Count() <= availableCarts)
                {
                    // Free compartments are the cart type's compartments in sequence order, minus
                    // those already held by the batch's orders.
                    var usedCarts = batch.OrderHeaders.Select(o => o.CartCompartment).OrderBy(c => c.Sequence).ToList();
                    var remCarts = cartType.CartType.CartCompartments.OrderBy(c => c.Sequence).ToList();

                    foreach (var cart in usedCarts)
                    {
                        if (remCarts.Contains(cart))
                        {
                            remCarts.Remove(cart);
                        }
                    }
                    int iCart = 0;
                    foreach (var id in orderHeaderIds)
                    {
                        var oh = Db.OrderHeaders.Find(id);
                        // Ids already in a batch are skipped without using a compartment, and the
                        // method still returns true.
                        if (oh.BatchId == null)
                        {
                            oh.CartCompartmentId = remCarts[iCart].Id;
                            // Each added order takes the cart type of the reference header.
                            oh.CartTypeId = cartType.CartTypeId;
                            // ChaosVerify follows isPackOne, the same way BatchPackOne sets it
                            // true and Batch sets it false.
                            oh.ChaosVerify = isPackOne;

                            batch.OrderHeaders.Add(oh);
                            iCart++;
                        }
                    }
                    Db.SaveChanges();
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}

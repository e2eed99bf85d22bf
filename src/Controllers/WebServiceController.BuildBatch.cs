/*
 * Handles a tablet's POST request that groups orders into a new batch, each order placed in a cart
 * compartment. The device is verified first, then the orders and compartments are checked. Any
 * failure comes back as a JSON error rather than an HTTP error status. Only when every check
 * passes is a batch created and given the area of one of the orders. The orders, their open lines
 * and the batch are then marked in process, and the new batch id is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TabletDirector.Filters;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using System.Web.SessionState;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ServiceModels;
using TabletDirector.Models.ControllerModels;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        [HttpPost]
        public ActionResult BuildBatch(string deviceKey, string macAddr, List<SmBatchOrderAssignment> assignments)
        {
            // VerifyDevice returns a wrapper: on error its message goes back as a JSON error and
            // nothing below runs; otherwise Data holds the device.
            var jsonRequest = VerifyDevice(deviceKey, macAddr);
            if (jsonRequest.HasError)
            {
                return Json(JsonResponse.Error(jsonRequest.ErrorMessage));
            }
            var device = jsonRequest.Data;
            Logger.Debug("BuildBatch called for device: {0} with {1} assigments", deviceKey, assignments.Count);

            // The ids are copied into lists so the Contains calls below can be used inside the
            // database queries.
            var orderIds = assignments.Select((asn) => asn.OrderHeaderId).ToList();
            var compartIds = assignments.Select((asn) => asn.CompartmentId).ToList();

            if (!orderIds.Any())
            {
                return Json(JsonResponse.Error("Cannot build batch with no orders.)"));
            }
            // The checks run in order (complete orders, orders already on a batch, unknown orders,
            // unknown compartments), and only the first offending row is reported.
            var completed = Db.OrderHeaders.FirstOrDefault(oh => orderIds.Contains(oh.Id) && oh.OrderStatus == OrderStatus.Complete);
            if(completed != null)
            {
                return Json(JsonResponse.Error("Cannot build a completed order (" + completed.OrderNumber + ")"));
            }

            var alreadyOnBatch = Db.OrderHeaders.FirstOrDefault((oh) => orderIds.Contains(oh.Id) && oh.BatchId != null);
            if (alreadyOnBatch != null)
            {
                return Json(JsonResponse.Error("Order (" + alreadyOnBatch.OrderNumber + ") is already on batch (" + alreadyOnBatch.Batch.Name + ")"));
            }

            // OrderDetails are loaded with the headers so the line loop below works on them.
            var headers = Db.OrderHeaders.Include(oh => oh.OrderDetails).Where((oh) => orderIds.Contains(oh.Id)).ToDictionary((oh) => oh.Id);
            var compartments = Db.CartCompartments.Where((cc) => compartIds.Contains(cc.Id)).ToDictionary((cc) => cc.Id);

            // The dictionaries hold only ids that matched a row, so an assignment whose key is
            // absent names a missing order or compartment.
            var missingOrder = assignments.FirstOrDefault((asn) => !headers.ContainsKey(asn.OrderHeaderId));
            if (missingOrder != null)
            {
                return Json(JsonResponse.Error("Order (id=" + missingOrder.OrderHeaderId + ") was not found"));
            }

            var missingCompartment = assignments.FirstOrDefault((asn) => !compartments.ContainsKey(asn.CompartmentId));
            if (missingCompartment != null)
            {
                return Json(JsonResponse.Error("Cart compartment (id=" + missingCompartment.CompartmentId + ") was not found"));
            }

            // The batch is created only after every check has passed, so a rejected request leaves
            // no new batch behind.
            var newBatchId = BatchService.CreateNewBatch(true);
            var newBatch = Db.Batches.Find(newBatchId.Id);
            Logger.Debug("New Batch: {0}[id={1}] created", newBatch.Name, newBatch.Id);

            // All same area - can't verify in client since we don't know the areas per order
            var area = headers.First().Value;
            newBatch.AreaId = area.AreaId;
            newBatch.Area = area.Area;

            // This first save stores the batch's area before any order is attached to it.
            Db.SaveChanges();


            foreach (var asgn in assignments)
            {
                // These lookups cannot miss, because the checks above already matched every
                // assignment.
                var order = headers[asgn.OrderHeaderId];
                var comp = compartments[asgn.CompartmentId];

                Logger.Debug("Assigning Order: {0}[id={1}] to Batch: {2}[id={3}] in Compartment: {4}[id={5}]", order.OrderNumber, order.Id, newBatch.Name, newBatch.Id, comp.CompartmentName, comp.Id);

                // Set the compartment
                order.CartCompartmentId = comp.Id;
                order.CartTypeId = comp.CartTypeId;
                order.BatchId = newBatch.Id;
                // Mark order as in process
                order.OrderStatus = OrderStatus.InProcess;

                // The in-process time comes from ConvertDateTime applied to the text form of the
                // current UTC time.
                order.InProcessDateTime = ConvertDateTime(DateTime.UtcNow.ToString());

                // Mark all lines as InProcess ...
                foreach (var line in order.OrderDetails)
                {
                    // Lines already Complete or Packed keep their status and device. For an order
                    // with one Complete, one Packed and one other line, only the third becomes
                    // InProcess and is tied to the calling device.
                    if (line.Status != OrderDetailStatus.Complete && line.Status != OrderDetailStatus.Packed)
                    {
                        Logger.Debug("Setting Order: {0}[id={1}] Line: {2}[id={3}] to InProcess with device: {4}[id={5}]", order.OrderNumber, order.Id, line.LineNumber, line.Id, device.Name, device.Id);
                        line.DeviceId = device.Id;
                        line.Status = OrderDetailStatus.InProcess;
                    }
                }
            }

            newBatch.Status = BatchStatus.InProcess;


            // The second save writes the order, line and batch status changes together.
            Db.SaveChanges();

            var res = JsonResponse.Success();
            res.Data = newBatch.Id.ToString();
            return Json(res);
        }
    }
}

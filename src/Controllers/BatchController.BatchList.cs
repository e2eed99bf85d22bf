/*
 * Lists batches for a grid as JSON. GetBatches builds one query over batches with their orders,
 * order lines, devices, cart types and zone loaded eagerly, narrows it by status, cart type, name,
 * notes and creation dates, then runs it and turns each batch into a BatchDisplay row. Two helpers
 * sum up each batch's lines: GetDeviceForBatch reports device assignment and GetAllocationStatus
 * reports pick-location allocation against the "UNKNOWN" location, which is looked up once per
 * request. Dispose releases the shared Db context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Kendo.DynamicLinq;
using Newtonsoft.Json;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Controllers {
    public partial class BatchController : Controller {
        public ActionResult GetBatches(string status, int? cartTypeId, string name, string notes, DateTime? startDateTime=null, DateTime? endDateTime=null) {
            // This is fetched once and reused for every batch. If no location has this name it is
            // null, and any check that reaches its Id throws inside GetAllocationStatus, whose
            // catch leaves that column empty.
            var unknown = Db.Locations.FirstOrDefault(l => l.DisplayName == "UNKNOWN");

            var batches = Db.Batches
                .Include("OrderHeaders")
                .Include("OrderHeaders.OrderDetails")
                .Include("OrderHeaders.OrderDetails.Device")
                .Include("OrderHeaders.CartType")
                .Include("Zone")
                .AsQueryable();

            // Any other status, including null, leaves the query unfiltered. A closed batch with
            // orders lands in exactly one of "Complete" or "Closed", since the two conditions are
            // opposites. A closed batch with no orders passes All and shows under "Closed".
            switch (status) {
                case "Open":
                    batches = batches.Where(b => b.Status != BatchStatus.Closed); // do not return closed batches
                    break;
                case "Complete":
                    batches = batches.Where(b => b.Status == BatchStatus.Closed && b.OrderHeaders.Any(o => !o.IsPacked && !o.IsVerified)); // return all only partially complete batches that are closed
                    break;
                case "Closed":
                    batches = batches.Where(b => b.Status == BatchStatus.Closed && b.OrderHeaders.All(o => o.IsPacked || o.IsVerified));
                    break;
            }

            if (cartTypeId != null && cartTypeId!=0) { // default all
                // Any() is needed because All() is true for a batch with no orders, which would
                // otherwise match every cart type.
                batches = batches.Where(b => b.OrderHeaders.Any() && b.OrderHeaders.All(oh => oh.CartTypeId == cartTypeId));
            }

            if (!string.IsNullOrEmpty(name)) {
                batches = batches.Where(b => b.Name.Contains(name));
            }

            if (!string.IsNullOrEmpty(notes)) {
                batches = batches.Where(b => b.Notes.Contains(notes));
            }

            // Both date bounds are inclusive, and either can be given alone.
            if (startDateTime != null) {
                batches = batches.Where(o => o.CreateDateTime >= startDateTime.Value);
            }

            if (endDateTime != null) {
                batches = batches.Where(o => o.CreateDateTime <= endDateTime.Value);
            }

            // ToList runs the SQL here. The projection that follows runs in memory because it
            // calls the private helpers below.
            var batchList = batches.ToList()
                .Select(b => {
                    return new BatchDisplay {
                        Name = b.Name,
                        CartType = b.OrderHeaders.Any() ? (b.OrderHeaders.First().CartType != null ? b.OrderHeaders.First().CartType.Name : "") : "",
                        Device = GetDeviceForBatch(b),
                        Sequence = b.Sequence,
                        OrderCount = b.OrderHeaders.Any() ? b.OrderHeaders.Count : 0,
                        LineCount = b.OrderHeaders.Any() ? b.OrderHeaders.SelectMany(oh => oh.OrderDetails).Count() : 0,
                        Status = b.Status.ToString(),
                        Notes = b.Notes,
                        Zone = b.Zone != null ? b.Zone.Name : "",
                        Cart = b.Cart != null ? b.Cart.Label : "",
                        Value = b.Id,
                        Active = b.OrderHeaders.Any() && b.OrderHeaders.Any(o=>o.OrderDetails.Any(d=>d.PickActive)),
                        Allocation = GetAllocationStatus(b.OrderHeaders.SelectMany(oh => oh.OrderDetails).ToList(), unknown),
                        CreateDateTime = b.CreateDateTime,
                        Area =  b.Area!=null ? b.Area.Name : "",
                        PackOne = b.OrderHeaders.Any() ? b.OrderHeaders.First().ChaosVerify : false
                    };
                }
                ).ToList();

            // This is the count after filtering. With no paging it always equals the number of
            // rows in data.
            var count = batchList.Count();

            return Content(JsonConvert.SerializeObject(new {
                total = count,
                data = batchList
            }), "application/json");
        }

        private string GetDeviceForBatch(Batch b) {
            // look at all the order details
            if (!b.OrderHeaders.Any()) {
                return "";
            }

            var orderDetails = b.OrderHeaders.SelectMany(oh => oh.OrderDetails).ToList();

            try {
                // Lines that are Complete or Packed don't need a device. For example, one
                // Available line with no device makes the batch "Unassigned".
                if (orderDetails.Where(d => d.DeviceId == null && d.Status != OrderDetailStatus.Complete && d.Status != OrderDetailStatus.Packed).Any()) {
                    return "Unassigned";
                }

                // Lines are compared with the first line's DeviceId. If no line has a device, All
                // is true and First() below throws, so the catch returns "". Two lines both on
                // device 7 return that device's name.
                if (orderDetails.Where(d => d.DeviceId != null).All(d => d.DeviceId == orderDetails.First().DeviceId)) {
                    // return the device name for any device - set to first
                    return orderDetails.Where(d=>d.DeviceId != null).First().Device.Name;
                }
                return "(Multiple)";
            } catch (Exception) {
                return "";
            }
        }

        private string GetAllocationStatus(List<OrderDetail> orderDetails, Location unknown) {
            try {
                // An empty list is handled first, so the later FirstOrDefault() calls have an
                // element.
                if (orderDetails.Count == 0) {
                    return "(No Lines)";
                }

                // all details must have a pick location to start doing allocation
                if (orderDetails.All(od => od.PickLocationId!=null)) {
                    // Only Available and InProcess lines are checked. If there are none, All() is true
                    // and the batch shows "All Unknown". For example, three Complete lines give
                    // "All Unknown".
                    if (orderDetails.Where(od => od.Status == OrderDetailStatus.Available || od.Status == OrderDetailStatus.InProcess).All(od => od.PickLocationId == unknown.Id)) {
                        return "All Unknown";
                    }

                    // Reached only when some open line sits at a real location. Then any line at
                    // UNKNOWN, in any status, marks the batch "Unknown".
                    if (orderDetails.Any(od => od.PickLocationId == unknown.Id)) {
                        return "Unknown";
                    }

                    // pick locations were not null
                    if (orderDetails.FirstOrDefault().PickLocation != null) {
                        if (orderDetails.All(od => od.PickLocation.ZoneId == orderDetails.FirstOrDefault().PickLocation.ZoneId)) {
                            if (orderDetails.FirstOrDefault().PickLocation.Zone != null) {
                                return orderDetails.FirstOrDefault().PickLocation.Zone.Name;
                            }
                            return "Allocated";
                        }
                        return "(Multiple)";
                    }
                    return "";
                } 
                // Some lines have a location and others don't.
                if (orderDetails.Any(od => od.PickLocation != null)) { // at least one not null
                    return "Partial";
                }
                return "Not Allocated";
            } catch (Exception) { //OrderHeaders not populated
                return "";
            }
        }

        protected override void Dispose(bool disposing) {
            // Db is shared by every action in this controller, so it is released here before the
            // base disposal.
            Db.Dispose();
            base.Dispose(disposing);
        }
    }
}

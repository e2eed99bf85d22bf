/*
 * Builds display strings and JSON lookup lists for batch screens. Some helpers summarise an order
 * from its detail lines: its pick zones, or its item number and description. Others serialize the
 * device and cart-type lists as JSON content. GetAllocationZone, GetItem and GetItemDescription
 * catch every exception and return an empty string. AllocatedZone has no handler and checks the
 * header's own ZoneId before looking at any lines. The nested classes are plain data shapes for
 * JSON and grid rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing.Printing;
using System.Linq;
using System.Net.Mail;
using System.Web.Mvc;
using System.Web.Security;
using LogicNP.CryptoLicensing;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using System.Data.Entity.Core;

namespace TabletDirector.Controllers {
    public partial class BatchController : Controller {

        /// <summary>
        /// Each test is checked in turn: no lines gives "(No Lines)", and any line without a pick
        /// location gives "Not Allocated". Any line at the unknown location gives "Unknown", and
        /// lines all sharing one zone give that zone's name. Otherwise the result is a sorted,
        /// comma-joined list of distinct zone names. Any exception, such as a null PickLocation met
        /// during the zone comparison, returns "".
        /// </summary>
        public string GetAllocationZone(OrderHeader orderHeader, Location unknown)
        {
            try
            {
                if (orderHeader.OrderDetails.Count == 0)
                    return "(No Lines)";
                else
                {
                    // A single line with no PickLocationId marks the whole order as not allocated,
                    // before any zone is read.
                    if (orderHeader.OrderDetails.All(d => d.PickLocationId.HasValue))
                    {
                        if (orderHeader.OrderDetails.Any(d => d.PickLocationId == unknown.Id))
                            return "Unknown";
                        else
                        {
                            // Every line's ZoneId is compared against the first line's. When all
                            // match, the first line's zone name stands for the order.
                            if (orderHeader.OrderDetails.All(d => d.PickLocation.ZoneId == orderHeader.OrderDetails.FirstOrDefault().PickLocation.ZoneId))
                                return orderHeader.OrderDetails.FirstOrDefault().PickLocation.Zone.Name;
                            else
                            {
                                var builder = new System.Text.StringBuilder();
                                List<string> zones = new List<string>();
                                // Lines whose location or zone is null are skipped here rather
                                // than throwing.
                                foreach (var odAlloc in orderHeader.OrderDetails)
                                    if (odAlloc.PickLocation != null && odAlloc.PickLocation.Zone != null)
                                        zones.Add(odAlloc.PickLocation.Zone.Name);
                                List<string> uniqueZones = zones.Distinct().ToList();
                                // Uses the default string comparer, so zones "B", "A", "B" end up
                                // as "A", "B".
                                uniqueZones.Sort();
                                foreach (string zone in uniqueZones)
                                    builder.AppendFormat("{0},", zone);
                                // Each name was written with a trailing comma, so trimming the
                                // last one turns "A,B," into "A,B".
                                return builder.ToString().TrimEnd(',');
                            }
                        }
                    }
                    else
                        return "Not Allocated";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// One line gives its item number. Several lines sharing one ItemMasterId also give that
        /// number, while differing items give "(Multiple)". No lines gives "No Details", and any
        /// exception gives "".
        /// </summary>
        public string GetItem(OrderHeader oh)
        {
            try
            {
                if (oh.OrderDetails.Count() == 1)
                    return oh.OrderDetails.FirstOrDefault().ItemMaster.ItemNumber;
                else if (oh.OrderDetails.Count() > 1)
                {
                    // Lines are compared by ItemMasterId, not by item number, so two lines for the
                    // same item master count as one item.
                    if (oh.OrderDetails.Select(d => d.ItemMasterId).Distinct().Count() == 1)
                        return oh.OrderDetails.FirstOrDefault().ItemMaster.ItemNumber;
                    else
                        return "(Multiple)";
                }
                else
                    return "No Details";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Follows the same branching as GetItem but returns ItemDescription, so a change to one
        /// rule likely belongs in both.
        /// </summary>
        public string GetItemDescription(OrderHeader oh)
        {
            try
            {
                if (oh.OrderDetails.Count() == 1)
                    return oh.OrderDetails.FirstOrDefault().ItemMaster.ItemDescription;
                else if (oh.OrderDetails.Count() > 1)
                {
                    if (oh.OrderDetails.Select(d => d.ItemMasterId).Distinct().Count() == 1)
                        return oh.OrderDetails.FirstOrDefault().ItemMaster.ItemDescription;
                    else
                        return "(Multiple)";
                }
                else
                    return "No Details";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// A ZoneId set on the header wins and returns Zone.Name without looking at the lines.
        /// Exceptions here propagate, since there is no catch.
        /// </summary>
        private string AllocatedZone(OrderHeader orderHeader, Location unknown)
        {
            if (!orderHeader.ZoneId.HasValue)
            {
                if (orderHeader.OrderDetails.Count() != 0)
                {
                    if (!orderHeader.OrderDetails.All(od => od.PickLocationId.HasValue))
                        return "(NOT ALLOCATED)";
                    else
                    {
                        // Once every line is allocated and none sits at the unknown location,
                        // "(Multiple)" is returned without comparing the lines' zones.
                        if (!orderHeader.OrderDetails.Any(od => od.PickLocationId == unknown.Id))
                            return "(Multiple)";
                        else
                            return "(UNKNOWN)";
                    }
                }
                else
                    return "(No Lines)";
            }
            else
                return orderHeader.Zone.Name;
        }

        public class JsonDevice {
            public string Device { get; set; }
            public int Id { get; set; }
        }

        public ActionResult GetDeviceList() {
            // The projection runs in the database query, so only Name and Id are fetched.
            List<JsonDevice> devices = Db.Devices.Select(d => new JsonDevice { Device = d.Name, Id = d.Id }).ToList();
            // The extra "(Multiple)" entry is added after the database rows, and its Id stays at
            // the int default of 0.
            devices.Add(new JsonDevice {Device = "(Multiple)"});
            // Serialized with Json.NET and returned as raw content with an application/json type,
            // rather than through MVC's Json result.
            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(devices), "application/json");
        }

        public class JsonCartType {
            public string CartType { get; set; }
            public int Id { get; set; }
        }

        public ActionResult GetCartTypes() {
            // Distinct is applied to whole CartType rows before projection, so rows are compared
            // as entities, not by name.
            List<JsonCartType> cartTypes = Db.CartTypes.Distinct().Select(c => new JsonCartType { CartType = c.Name, Id = c.Id }).ToList();
            return Content(Newtonsoft.Json.JsonConvert.SerializeObject(cartTypes), "application/json");
        }

        public class CartTypeGrid {
            public string CartTypeName { get; set; }
            public string OrderNumber { get; set; }
            public DateTime? CreateDateTime { get; set; }
            public int Sequence { get; set; }
            public string Zone { get; set; }
            public string Area { get; set; }
            public string AllocatedZone { get; set; }
            public string CustomerName { get; set; }
            public string CustomerCountry { get; set; }
            public string ShipMethod { get; set; }
            public string VendorName { get; set; }
            public string StopNumber { get; set; }
            public int LineCount { get; set; }
            public string Item { get; set; }
            public string ItemDescription { get; set; }
            public int TotalQuantity { get; set; }
            public decimal TotalCube { get; set; }
            public int Value { get; set; }
            public bool Selected { get; set; }
            public string OrderStatus { get; set; }
            public string OrderItem { get; set; }
            public string OrderItemDescription { get; set; }
            public string ECommerceShop { get; set; }
            public string OrderHeaderNotes { get; set; }
            public string CustomField1 { get; set; }
            public string CustomField2 { get; set; }
            public string CustomField3 { get; set; }
            public string CustomField4 { get; set; }
            public string PutawayZone { get; set; }
            /// <summary>
            /// Unlike the four string custom fields, CustomField5 is a nullable date.
            /// </summary>
            public DateTime? CustomField5 { get; set; }
        }

        public class BatchDisplay {
            public bool Selected { get; set; }
            public string Name { get; set; }
            public string Status { get; set; }
            public string Device { get; set; }
            public int Sequence { get; set; }
            public int OrderCount { get; set; }
            public int LineCount { get; set; }
            public string CartType { get; set; }
            public string Notes { get; set; }
            public string Allocation { get; set; }
            public string Zone { get; set; }
            public string Cart { get; set; }
            public string Area { get; set; }
            public int Value { get; set; }
            public bool Active { get; set; }
            public bool PackOne { get; set; }
            /// <summary>
            /// CreateDateTime is non-nullable here, while CartTypeGrid allows a missing timestamp.
            /// </summary>
            public DateTime CreateDateTime { get; set; }
        }

    }
}

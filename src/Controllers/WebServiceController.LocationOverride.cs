/*
 * Builds the candidate pick locations for one order line and returns them as JSON. The home
 * location comes first, then each dedicated location, then any other location that holds inventory
 * for the item. For each location, on-hand stock is read through InventoryService and converted
 * into the line's unit of measure. It is paired with an available figure in pieces, which
 * subtracts what other open order lines already expect to pick there. The Db context and the
 * Settings.MultipleUOM flag, both shared with the rest of the partial controller, decide which
 * lines count as reservations and whether case conversions apply.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ServiceModels;
using UOM = TabletDirector.Models.Enums.UOM;


namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {

        /// <summary>
        /// Responds with a JSON array of SmOrderLineOverrideLocation for the order detail named by
        /// orderDetailId. Quantity is in the line's unit (cases or pieces), while AvailableQuantity
        /// is always on-hand pieces minus reserved pieces.
        /// </summary>
        public ActionResult GetLocationsForOverride (string deviceKey, string macAddr, int orderDetailId)
        {
            // Entries are added in a fixed order: home, then dedicated, then the rest. The
            // duplicate check in the final loop depends on the earlier entries already being in
            // this list.
            var returnList = new List<SmOrderLineOverrideLocation>();
            var orderDetail = Db.OrderDetails.Find (orderDetailId);
            var itm = orderDetail.ItemMaster;

            // Add home Location
            if (itm.HomeLocationId != null)
            {
                // Raw on-hand quantity for this item at the home location, in pieces; the
                // conversion below derives the displayed Quantity from it.
                var homeQuantity = InventoryService.GetInventoryQuantity (itm.HomeLocationId.Value, itm.Id);

                decimal homeQuantConverted = 0;
                // Conversion cases: a Case line with MultipleUOM on and a positive CaseQuantity
                // divides pieces by the case size. A Case line with MultipleUOM off, or with no
                // usable case size, reports 0. Any other unit reports pieces unchanged.
                if (orderDetail.UnitOfMeasure == TabletDirector.Models.Enums.UOM.Case)
                {
                    if (Settings.MultipleUOM)
                    {
                        if (orderDetail.ItemMaster.CaseQuantity.HasValue
                            && orderDetail.ItemMaster.CaseQuantity > 0)
                        {
                            homeQuantConverted = Convert.ToDecimal (homeQuantity) / orderDetail.ItemMaster.CaseQuantity.Value;
                        }
                    } else
                    {
                        homeQuantConverted = 0;
                    }
                }
                else
                {
                    homeQuantConverted = Convert.ToDecimal(homeQuantity);
                }

                // Reservations are other lines for the same item and pick location that are
                // neither Complete nor Packed. The line being overridden is excluded so it does
                // not count against itself. ItemMaster is included because case lines need its
                // CaseQuantity.
                var inventoryReservations = Db.OrderDetails.Include(od=>od.ItemMaster).Where(od =>
                            od.Status != OrderDetailStatus.Complete
                            && od.Status != OrderDetailStatus.Packed
                            && od.ItemMasterId == itm.Id
                            && od.PickLocationId == itm.HomeLocationId
                            && od.Id != orderDetailId).ToList();
                // reservedQ is always in pieces. Each-lines add their Quantity directly; case
                // lines add Quantity times CaseQuantity, but only when MultipleUOM is on,
                // otherwise they add nothing.
                var reservedQ = 0;
                if (inventoryReservations.Any())
                {
                    reservedQ = inventoryReservations.Where(d => d.UnitOfMeasure == UOM.Each).Sum(od => od.Quantity);
                    if (Settings.MultipleUOM)
                    {
                        // Example: an Each line of 5 and a Case line of 2 with CaseQuantity 12
                        // give reservedQ = 5 + 24 = 29.
                        foreach (var detail in inventoryReservations.Where(d => d.UnitOfMeasure == UOM.Case).ToList())
                        {
                            var reservationPieceQuantity = detail.Quantity * detail.ItemMaster.CaseQuantity.Value;
                            reservedQ += reservationPieceQuantity;
                        }
                    }
                }
                // Example: 48 pieces at home, CaseQuantity 12, a Case line and MultipleUOM on give
                // Quantity 4. With reservedQ 29, AvailableQuantity is 48 - 29 = 19 pieces, not
                // cases. Name, zone and type fall back to empty or 0 when the home location
                // navigation is not loaded.
                var homeLoc = new SmOrderLineOverrideLocation
                {
                    LocationId = itm.HomeLocationId ?? 0,
                    Name = itm.HomeLocation != null ? itm.HomeLocation.Name : "",
                    DisplayName = itm.HomeLocation != null ? itm.HomeLocation.DisplayName : "",
                    Zone = itm.HomeLocation != null && itm.HomeLocation.Area != null ? itm.HomeLocation.Area.Name : "",
                    Quantity = homeQuantConverted,
                    UOM = orderDetail.UnitOfMeasure.ToUOMString(),
                    IsHome = true,
                    LocationType = itm.HomeLocation != null ? (int)itm.HomeLocation.LocType : 0,
                    AvailableQuantity = homeQuantity - reservedQ
                };
                returnList.Add(homeLoc);
            }

            // Each dedicated location goes through the same steps as the home location and is
            // flagged IsDedicated. It is not checked against the home location, so a dedicated
            // location that is also the home appears twice.
            if (itm.DedicatedLocations != null)
            {
                foreach (var dedicatedLocation in itm.DedicatedLocations)
                {
                    var dedicatedQuantity = InventoryService.GetInventoryQuantity (dedicatedLocation.Id, itm.Id);

                    decimal dedicatedQuantConverted = 0;
                    if (orderDetail.UnitOfMeasure == TabletDirector.Models.Enums.UOM.Case)
                    {
                        if (Settings.MultipleUOM)
                        {
                            if (orderDetail.ItemMaster.CaseQuantity.HasValue
                                && orderDetail.ItemMaster.CaseQuantity > 0)
                            {
                                dedicatedQuantConverted = Convert.ToDecimal (dedicatedQuantity) / orderDetail.ItemMaster.CaseQuantity.Value;
                            }
                        } else
                        {
                            dedicatedQuantConverted = 0;
                        }
                    }
                    else
                    {
                        dedicatedQuantConverted = Convert.ToDecimal(dedicatedQuantity);
                    }

                    // Same reservation query as for the home location, keyed on this dedicated
                    // location's id.
                    var inventoryReservations = Db.OrderDetails.Include(od => od.ItemMaster).Where(od =>
                            od.Status != OrderDetailStatus.Complete
                            && od.Status != OrderDetailStatus.Packed
                            && od.ItemMasterId == itm.Id
                            && od.PickLocationId == dedicatedLocation.Id
                            && od.Id != orderDetailId).ToList ();
                    var reservedQ = 0;
                    if (inventoryReservations.Any ())
                    {
                        reservedQ = inventoryReservations.Where (d => d.UnitOfMeasure == UOM.Each).Sum (od => od.Quantity);
                        if (Settings.MultipleUOM)
                        {
                            foreach (var detail in inventoryReservations.Where(d => d.UnitOfMeasure == UOM.Case).ToList())
                            {
                                var reservationPieceQuantity = detail.Quantity * detail.ItemMaster.CaseQuantity.Value;
                                reservedQ += reservationPieceQuantity;
                            }
                        }
                    }
                    var dedicatedLoc = new SmOrderLineOverrideLocation
                    {
                        LocationId = dedicatedLocation.Id,
                        Name = dedicatedLocation.Name,
                        DisplayName = dedicatedLocation.DisplayName,
                        Zone = dedicatedLocation.Area != null ? dedicatedLocation.Area.Name : "",
                        Quantity = dedicatedQuantConverted,
                        UOM = orderDetail.UnitOfMeasure.ToUOMString(),
                        IsHome = false,
                        IsDedicated = true,
                        LocationType = (int)dedicatedLocation.LocType,
                        AvailableQuantity = dedicatedQuantity - reservedQ,
                    };
                    returnList.Add (dedicatedLoc);
                }
            }

            // Remaining locations come from the item's inventory records. Home and already-listed
            // dedicated locations are skipped, so each such location appears once, marked as
            // neither home nor dedicated.
            var inventory = InventoryService.GetInventory (null, itm.Id);
            foreach (var inv in inventory)
            {
                if (itm.HomeLocationId.HasValue && itm.HomeLocationId == inv.LocationId) continue;
                // Compares against every entry added so far, which covers dedicated locations and
                // any location repeated in the inventory results.
                if (returnList.Any (l => l.LocationId == inv.LocationId)) continue;
                // Reserved pieces at this inventory location, counted the same way as above.
                var inventoryReservations = Db.OrderDetails.Include (od => od.ItemMaster).Where (od =>
                    od.Status != OrderDetailStatus.Complete
                    && od.Status != OrderDetailStatus.Packed
                    && od.ItemMasterId == itm.Id
                    && od.PickLocationId == inv.LocationId
                    && od.Id != orderDetailId).ToList ();
                var reservedQ = 0;
                if (inventoryReservations.Any ())
                {
                    reservedQ = inventoryReservations.Where (d => d.UnitOfMeasure == UOM.Each).Sum (od => od.Quantity);
                    if (Settings.MultipleUOM)
                    {
                        foreach (var detail in inventoryReservations.Where(d => d.UnitOfMeasure == UOM.Case).ToList ())
                        {
                            var reservationPieceQuantity = detail.Quantity * detail.ItemMaster.CaseQuantity.Value;
                            reservedQ += reservationPieceQuantity;
                        }
                    }
                }
                decimal converted = 0;
                // Unlike the home and dedicated branches, turning MultipleUOM off here reports the
                // raw piece quantity even for a Case line. With MultipleUOM on, a Case line
                // without a positive CaseQuantity still reports 0.
                if (Settings.MultipleUOM)
                {
                    if (orderDetail.UnitOfMeasure == TabletDirector.Models.Enums.UOM.Case)
                    {
                        if (orderDetail.ItemMaster.CaseQuantity.HasValue
                            && orderDetail.ItemMaster.CaseQuantity > 0)
                        {
                            converted = Convert.ToDecimal (inv.Quantity) / orderDetail.ItemMaster.CaseQuantity.Value;
                        }
                    }
                    else
                    {
                        converted = Convert.ToDecimal(inv.Quantity);
                    }
                } else
                {
                    converted = Convert.ToDecimal (inv.Quantity);
                }
                // The three initializers differ only in AvailableQuantityCases, which is set when
                // MultipleUOM is on and the inventory item has a positive CaseQuantity.
                SmOrderLineOverrideLocation opt = null;
                if (Settings.MultipleUOM)
                {
                    if (inv.ItemMaster.CaseQuantity.HasValue
                        && inv.ItemMaster.CaseQuantity > 0)
                    {
                        // AvailableQuantityCases expresses the available pieces in cases. For
                        // example, 40 on hand with 16 reserved and CaseQuantity 12 gives 24 / 12 =
                        // 2.
                        opt = new SmOrderLineOverrideLocation
                        {
                            LocationId = inv.LocationId,
                            Name = inv.Location.Name,
                            DisplayName = inv.Location.DisplayName,
                            Zone = inv.Location.Area != null ? inv.Location.Area.Name : "",
                            Quantity = converted,
                            UOM = orderDetail.UnitOfMeasure.ToUOMString(),
                            IsHome = false,
                            LocationType = (int)inv.Location.LocType,
                            AvailableQuantity = inv.Quantity - reservedQ,
                            AvailableQuantityCases = (inv.Quantity - reservedQ) / inv.ItemMaster.CaseQuantity.Value
                        };
                    } else
                    {
                        opt = new SmOrderLineOverrideLocation
                        {
                            LocationId = inv.LocationId,
                            Name = inv.Location.Name,
                            DisplayName = inv.Location.DisplayName,
                            Zone = inv.Location.Area != null ? inv.Location.Area.Name : "",
                            Quantity = converted,
                            UOM = orderDetail.UnitOfMeasure.ToUOMString(),
                            IsHome = false,
                            LocationType = (int)inv.Location.LocType,
                            AvailableQuantity = inv.Quantity - reservedQ
                        };
                    }
                } else
                {
                    opt = new SmOrderLineOverrideLocation
                    {
                        LocationId = inv.LocationId,
                        Name = inv.Location.Name,
                        DisplayName = inv.Location.DisplayName,
                        Zone = inv.Location.Area != null ? inv.Location.Area.Name : "",
                        Quantity = converted,
                        UOM = orderDetail.UnitOfMeasure.ToUOMString(),
                        IsHome = false,
                        LocationType = (int)inv.Location.LocType,
                        AvailableQuantity = inv.Quantity - reservedQ,
                    };
                }
                returnList.Add (opt);
            }
            // AllowGet lets the endpoint answer plain GET requests; by default, MVC refuses to
            // return JSON to a GET.
            return Json (returnList, JsonRequestBehavior.AllowGet);

        }
    }
}

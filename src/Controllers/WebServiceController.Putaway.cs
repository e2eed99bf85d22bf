/*
 * Handles the putaway step for tablet devices: it lists purchase-order receipts still waiting to
 * be put away, suggests destination locations for an item, and records a finished putaway. Each
 * action first checks the calling device with VerifyDevice and returns a JSON error object if that
 * fails. GetPutaways and GetPutawayLocations read through the controller's shared Db context.
 * CompletePutaway opens its own DataContext and hands it to InventoryService, then validates,
 * saves the putaway and inventory change, writes a history record on a background thread and
 * forwards the putaway to the host service. When listing and when completing, the quantity still
 * open on a receipt is its received quantity minus the sum of its existing putaways.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using AutoMapper;
using Newtonsoft.Json;
using TabletDirector.Filters;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.ControllerModels;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.Enums;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ServiceModels;
using UOM = TabletDirector.Models.Enums.UOM;

namespace TabletDirector.Controllers
{
    public partial class WebServiceController : Controller
    {
        /// <summary>
        /// Returns the open putaways, optionally narrowed to one cart or location; an empty or null
        /// fromLocationOrCart returns every open putaway.
        /// </summary>
        public ActionResult GetPutaways(string deviceKey, string macAddr, int userId,
            string fromLocationOrCart)
        {
            var dev = VerifyDevice(deviceKey, macAddr);
            if (dev.HasError)
            {
                return Json(JsonResponse.Error(dev.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            Location fromLoc = null;
            Cart fromCart = null;

            if (!string.IsNullOrEmpty(fromLocationOrCart))
            {
                // Cart labels are tried before locations, so a value that matches both a cart
                // label and a location resolves to the cart.
                fromCart = Db.Carts.FirstOrDefault(c => c.Label == fromLocationOrCart);

                if (fromCart == null)
                {
                    // A location may be given by either its Name or its DisplayName.
                    fromLoc = Db.Locations.FirstOrDefault(l => l.Name == fromLocationOrCart || l.DisplayName == fromLocationOrCart);
                }

                if (fromCart == null && fromLoc == null)
                {
                    return Json(JsonResponse.Error("Invalid From Location or Cart"), JsonRequestBehavior.AllowGet);
                }
            }

            // Eager-loads the PO line, header, item and item aliases so the in-memory projection
            // below can read them.
            var poDetailReceipts = Db.PoDetailReceipts.Include("PoDetail")
                .Include("PoDetail.PoHeader")
                .Include("PoDetail.ItemMaster")
                .Include("PoDetail.ItemMaster.ItemAliases");

            // The Where runs in the database and ToList brings the rows into memory, so the Select
            // and its null checks run as ordinary C#. ReceivedQuantity here is what is still left,
            // e.g. 10 received with putaways of 3 and 4 gives 3. UOM Each maps to "EA" and any
            // other unit maps to "CS". The source is the received cart's label when there is one,
            // else the received location's DisplayName. Results are ordered by home-location
            // sequence and then by oldest receipt first.
            var putaways = poDetailReceipts
                .Where(rec => rec.Status == PoDetailReceiptStatus.Received && rec.PoDetail.PoHeader.Status != PoHeaderStatus.Complete)
                .ToList()
                .Select(
                    rec =>
                        new SmPutaway
                        {
                            PoDetailReceiptId = rec.Id,
                            PoNumber = rec.PoDetail.PoHeader.PoNumber,
                            ItemNumber = rec.PoDetail.ItemMaster.ItemNumber,
                            ItemDescription = rec.PoDetail.ItemMaster.ItemDescription,
                            ImageUrl = rec.PoDetail.ItemMaster.ImageUrl,
                            LotNumber = rec.LotNumber,
                            SerialNumber = rec.SerialNumber,
                            ReceivedQuantity = rec.ReceivedQuantity - rec.Putaways.Sum(p => p.Quantity),
                            UOM = rec.UOM == UOM.Each ? "EA" : "CS",
                            FromLocationOrCart = rec.ReceivedCart != null ? rec.ReceivedCart.Label : rec.ReceivedLocation.DisplayName,
                            ItemAliases = rec.PoDetail.ItemMaster.ItemAliases.Select(ia => ia.Value),
                            ReceivedDateTime = rec.ReceivedDateTime,
                            BackOrderedQuantity = rec.PoDetail.ItemMaster.BackOrderedQuantity ?? 0,
                            HomeLocation = rec.PoDetail.ItemMaster.HomeLocationId != null ? rec.PoDetail.ItemMaster.HomeLocation.Name : null,
                            HomeLocationSequence = rec.PoDetail.ItemMaster.HomeLocationId != null ? rec.PoDetail.ItemMaster.HomeLocation.PutawaySequence : 0,
                            PutawayZone = rec.PoDetail.ItemMaster.PutawayZone != null ? rec.PoDetail.ItemMaster.PutawayZone.Name : null,
                            PutawayZoneSequence = rec.PoDetail.ItemMaster.PutawayZone != null ? rec.PoDetail.ItemMaster.PutawayZone.Sequence : 0,
                            ItemRequiresProductionDate = rec.PoDetail.ItemMaster.RequireProductionDate
                        }
                    )
                .OrderBy(p => p.HomeLocationSequence)
                .ThenBy(p => p.ReceivedDateTime)
                .ToList();

            // This filter runs in memory on the projected source text; a location matches on
            // either its Name or its DisplayName, because the projection holds the DisplayName.
            if (fromCart != null)
            {
                putaways = putaways.Where(p => p.FromLocationOrCart == fromCart.Label).ToList();
            }
            else if (fromLoc != null)
            {
                putaways = putaways.Where(p => p.FromLocationOrCart == fromLoc.Name || p.FromLocationOrCart == fromLoc.DisplayName).ToList();
            }

            // An empty result is reported as an error object rather than an empty array.
            if (putaways.Count == 0)
            {
                return Json(JsonResponse.Error("No Putaways Found"), JsonRequestBehavior.AllowGet);
            }

            return Json(putaways, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds candidate putaway locations for an item: every inventory record it already has,
        /// plus its home location and dedicated locations where it has no stock yet.
        /// </summary>
        public ActionResult GetPutawayLocations(string deviceKey, string macAddr, string itemNumber, string uom)
        {
            var dev = VerifyDevice(deviceKey, macAddr);
            if (dev.HasError)
            {
                return Json(JsonResponse.Error(dev.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            var item = Db.ItemMasters.FirstOrDefault(im => im.ItemNumber == itemNumber);
            if (item == null)
            {
                return Json(JsonResponse.Error("Invalid Item"), JsonRequestBehavior.AllowGet);
            }
            // Set only when uom is "CS" in any letter case and the item's CaseQuantity is
            // positive; it selects which of the two projections below builds the list.
            bool isValidCase = false;
            if (!string.IsNullOrEmpty(uom) && uom.ToUpper() == "CS")
            {
                if (item.CaseQuantity != null && item.CaseQuantity > 0)
                {
                    isValidCase = true;
                }
            }
            List<SmPutawayLocation> locations = null;
            if (!isValidCase)
            {
                // One entry per inventory record of the item. HasConflicts is true when the item
                // forbids landing on a non-empty location and that record holds a positive
                // quantity.
                locations = item.Inventories.Select(i =>
                    new SmPutawayLocation
                    {
                        LocationId = i.LocationId,
                        LocationName = i.Location.Name,
                        LocationDisplayName = i.Location.DisplayName,
                        Zone = i.Location.PutawayZone != null ? i.Location.PutawayZone.Name : null,
                        Quantity = i.Quantity,
                        PutawaySequence = i.Location.PutawaySequence,
                        CreateDateTime = i.CreateDateTime,
                        IsHomeLocation = false,
                        HasConflicts = item.PreventLandingOnNonemptyLocation && i.Quantity > Decimal.Zero
                    }).ToList();
            } else
            {
                locations = item.Inventories.Select(i =>
                    new SmPutawayLocation
                    {
                        LocationId = i.LocationId,
                        LocationName = i.Location.Name,
                        LocationDisplayName = i.Location.DisplayName,
                        Zone = i.Location.PutawayZone != null ? i.Location.PutawayZone.Name : null,
                        Quantity = i.Quantity,
                        PutawaySequence = i.Location.PutawaySequence,
                        CreateDateTime = i.CreateDateTime,
                        IsHomeLocation = false,
                        HasConflicts = item.PreventLandingOnNonemptyLocation && i.Quantity > Decimal.Zero
                    }).ToList();
            }

            // The home location is appended with quantity 0 only when it has no inventory record
            // for this item, so a stocked home location appears only once, as an ordinary entry
            // with IsHomeLocation false.
            if (item.HomeLocation != null &&
                item.HomeLocation.Inventories.Count(i => i.ItemMasterId == item.Id) == 0)
            {
                SmPutawayLocation loc = new SmPutawayLocation
                {
                    LocationId = item.HomeLocation.Id,
                    LocationName = item.HomeLocation.Name,
                    LocationDisplayName = item.HomeLocation.DisplayName,
                    Zone = item.HomeLocation.PutawayZone != null ? item.HomeLocation.PutawayZone.Name : null,
                    Quantity = 0,
                    PutawaySequence = item.HomeLocation.PutawaySequence,
                    CreateDateTime = null,
                    IsHomeLocation = true
                };

                locations.Add(loc);
            }

            // dedicated locations
            if (item.DedicatedLocations != null)
            {
                foreach (var loc in item.DedicatedLocations)
                {
                    // Like the home location, a dedicated location is added only when it holds
                    // none of this item; stocked ones are already in the list.
                    if ((loc.Inventories.Count(i => i.ItemMasterId == item.Id) == 0))
                    { 
                        SmPutawayLocation newLoc = new SmPutawayLocation
                        {
                            LocationId = loc.Id,
                            LocationName = loc.Name,
                            LocationDisplayName = loc.DisplayName,
                            Zone = loc.PutawayZone != null ? loc.PutawayZone.Name : null,
                            Quantity = 0,
                            PutawaySequence = loc.PutawaySequence,
                            CreateDateTime = null,
                            IsHomeLocation = false,
                            IsDedicated = true
                        };

                        locations.Add(newLoc);
                    }
                }
            }

            // Sorted by PutawaySequence and then CreateDateTime. The added home and dedicated
            // entries have a null CreateDateTime, and nulls sort first, so within the same
            // sequence they come before dated inventory entries.
            locations = locations.OrderBy(x => x.PutawaySequence).ThenBy(x => x.CreateDateTime).ToList();
            // Serialized with JsonConvert and returned as application/json content rather than
            // through Json().
            return Content(JsonConvert.SerializeObject(locations), "application/json");
        }

        [HttpPost]
        public ActionResult CompletePutaway(string deviceKey, string macAddr, SmPutawayComplete putComplete)
        {
            var dev = VerifyDevice(deviceKey, macAddr);
            if (dev.HasError)
            {
                return Json(JsonResponse.Error(dev.ErrorMessage), JsonRequestBehavior.AllowGet);
            }

            // A fresh context for this site is created and given to InventoryService, so the
            // inventory service works on the same context as the receipt and putaway changes made
            // here.
            using (DataContext DB = new DataContext(site.ConnectionString))
            {
                InventoryService.Db = DB;

                var poDetailReceipt = DB.PoDetailReceipts.FirstOrDefault(p => p.Id == putComplete.PoDetailReceiptId);
                if (poDetailReceipt == null)
                {
                    return Json(JsonResponse.Error("Invalid PoDetailReceiptId"), JsonRequestBehavior.AllowGet);
                }

                // Case receipts need a case quantity on the item, because the inventory quantity
                // is later derived from it.
                if (poDetailReceipt.UOM == UOM.Case)
                {
                    if (poDetailReceipt.PoDetail.ItemMaster.CaseQuantity == null || poDetailReceipt.PoDetail.ItemMaster.CaseQuantity == 0)
                    {
                        return Json(JsonResponse.Error("Item Case Qty is not valid or set."));
                    }
                }

                // The destination is matched by Name or DisplayName, as in GetPutaways.
                var toLocation = DB.Locations.FirstOrDefault(loc => loc.Name == putComplete.ToLocationName || loc.DisplayName == putComplete.ToLocationName);
                if (toLocation == null)
                {
                    return Json(JsonResponse.Error("Invalid putaway location"), JsonRequestBehavior.AllowGet);
                }

                var user = DB.Users.Find(putComplete.UserId);
                if (user == null)
                {
                    return Json(JsonResponse.Error("Invalid User"), JsonRequestBehavior.AllowGet);
                }

                // The first check compares the request with the total received. The next one also
                // counts what is already put away, e.g. 10 received, 6 put away and 5 requested
                // passes here but fails there, since 6 + 5 = 11 > 10.
                if (putComplete.Quantity > poDetailReceipt.ReceivedQuantity)
                {
                    return Json(JsonResponse.Error("Cannot putaway more than received"), JsonRequestBehavior.AllowGet);
                }

                if (poDetailReceipt.Putaways.Sum(p => p.Quantity) + putComplete.Quantity > poDetailReceipt.ReceivedQuantity)
                {
                    return Json(JsonResponse.Error("Cannot putaway more than received"), JsonRequestBehavior.AllowGet);
                }

                // Zone rules apply only when the item lists zones. A location passes if the item's
                // zones contain either its Zone or its PutawayZone, e.g. Zone A and PutawayZone B
                // with item zones {B} is allowed. A location with neither zone is rejected.
                if (poDetailReceipt.PoDetail.ItemMaster.Zones.Any())
                {
                    var itemZones = poDetailReceipt.PoDetail.ItemMaster.Zones;

                    if (toLocation.Zone != null && toLocation.PutawayZone != null && !itemZones.Contains(toLocation.Zone) && !itemZones.Contains(toLocation.PutawayZone))
                    {
                        return Json(JsonResponse.Error(string.Format("Cannot store in Zone/Putaway Zone: {0}/{1}", toLocation.Zone.Name, toLocation.PutawayZone.Name)), JsonRequestBehavior.AllowGet);
                    }

                    if (toLocation.Zone != null && toLocation.PutawayZone == null && !itemZones.Contains(toLocation.Zone))
                    {
                        return Json(JsonResponse.Error(string.Format("Cannot store in Zone: {0}", toLocation.Zone.Name)), JsonRequestBehavior.AllowGet);
                    }

                    if (toLocation.Zone == null && toLocation.PutawayZone != null && !itemZones.Contains(toLocation.PutawayZone))
                    {
                        return Json(JsonResponse.Error(string.Format("Cannot store in Putaway Zone: {0}", toLocation.PutawayZone.Name)), JsonRequestBehavior.AllowGet);
                    }

                    if (toLocation.Zone == null && toLocation.PutawayZone == null)
                    {
                        return Json(JsonResponse.Error(string.Format("Cannot store in Location {0}. {0} does not have a zone. ", toLocation.DisplayName)), JsonRequestBehavior.AllowGet);
                    }
                }

                // A location that does not allow multiple items is refused if any inventory record
                // there belongs to a different item.
                if (!toLocation.MultipleItems)
                {
                    var inventory = DB.Inventories.FirstOrDefault(i => i.LocationId == toLocation.Id && i.ItemMasterId != poDetailReceipt.PoDetail.ItemMasterId);
                    if (inventory != null)
                    {
                        return Json(JsonResponse.Error("Location already contains: " + inventory.ItemMaster.ItemNumber), JsonRequestBehavior.AllowGet);
                    }
                }

                if (poDetailReceipt.Putaways.Sum(p => p.Quantity) + putComplete.Quantity > poDetailReceipt.ReceivedQuantity)
                {
                    return Json(JsonResponse.Error("Error completing putaway, quantity is greater than amount received."), JsonRequestBehavior.AllowGet);
                }

                // The putaway is stamped with the current time in the configured time zone. It is
                // added to the receipt's collection so the completion sum below includes it.
                Putaway putaway = new Putaway
                {
                    Quantity = putComplete.Quantity,
                    PutawayLocation = toLocation,
                    PutawayUser = user,
                    PutawayDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings)
                };
                poDetailReceipt.Putaways.Add(putaway);

                // The putaway quantity is in the receipt's unit and is converted to eaches for
                // inventory, e.g. 3 cases with a CaseQuantity of 12 adds 36.
                int qty2add = putComplete.Quantity;
                if (poDetailReceipt.UOM != UOM.Each)
                {
                    if (poDetailReceipt.PoDetail.ItemMaster.CaseQuantity != null && poDetailReceipt.PoDetail.ItemMaster.CaseQuantity > 0)
                    {
                        qty2add = putComplete.Quantity * poDetailReceipt.PoDetail.ItemMaster.CaseQuantity.Value;
                    }
                    else
                    {
                        throw new Exception("Error adding inventory to location, ItemMaster Case Qty not set");
                    }
                }

                // On failure this returns before SaveChanges below is reached, so this method does
                // not commit the putaway or receipt changes.
                if (!InventoryService.AddInventory(toLocation.Id, poDetailReceipt.PoDetail.ItemMasterId, qty2add, putComplete.UserId, ConvertDateTime(putComplete.ProductionDate)))
                {
                    return Json(JsonResponse.Error("Error adding inventory. Please check attributes."), JsonRequestBehavior.AllowGet);
                }

                // The production date is overwritten by each putaway, so the receipt keeps the
                // value from the latest one.
                poDetailReceipt.ProductionDateTime = ConvertDateTime(putComplete.ProductionDate);

                // Once the putaways add up to the full received quantity, the receipt's cart and
                // location are cleared and its status moves to Putaway. From then on it no longer
                // matches the Received filter in GetPutaways.
                if (poDetailReceipt.ReceivedQuantity == poDetailReceipt.Putaways.Sum(recp => recp.Quantity))
                {
                    poDetailReceipt.ReceivedCartId = null;
                    poDetailReceipt.ReceivedLocationId = null;
                    poDetailReceipt.Status = PoDetailReceiptStatus.Putaway;
                }

                // This single save commits the putaway, the receipt changes and whatever the
                // inventory service tracked on this context.
                DB.SaveChanges();

                var pod = poDetailReceipt.PoDetail;

                // The host message is built after the save, from the saved receipt and putaway. It
                // carries the location's Name and the quantity in the receipt's unit.
                var hostMsg = new PoPutaway
                {
                    PoNumber = pod.PoHeader.PoNumber,
                    BolNumber = pod.PoHeader.BolNumber,
                    LineNumber = pod.LineNumber,
                    ItemNumber = pod.ItemMaster.ItemNumber,
                    ItemDescription = pod.ItemMaster.ItemDescription,
                    Quantity = putaway.Quantity,
                    UOM = poDetailReceipt.UOM,
                    LotNumber = poDetailReceipt.LotNumber,
                    SerialNumber = poDetailReceipt.SerialNumber,
                    Location = putaway.PutawayLocation != null ? putaway.PutawayLocation.Name : null,
                    User = putaway.PutawayUser.UserName,
                    ProductionDate = poDetailReceipt.ProductionDateTime,
                    Device = dev.Data.Name,
                    HostId = pod.HostId,
                    ItemCustomField1 = pod.ItemMaster.CustomField1,
                    ItemCustomField2 = pod.ItemMaster.CustomField2,
                    ItemCustomField3 = pod.ItemMaster.CustomField3,
                    ItemCustomField4 = pod.ItemMaster.CustomField4,
                };

                // The history record is written on a separate thread with its own context, because
                // DB is disposed when this method returns. The response does not wait for it, and
                // any failure is only traced, never reported to the device.
                Thread t = new Thread(delegate ()
                {
                    try
                    {
                    using (DataContext DB2 = new DataContext(site.ConnectionString))
                    {
                        var history = new HistoryLog
                        {
                            PoNumber = hostMsg.PoNumber,
                            BolNumber = hostMsg.BolNumber,
                            ItemNumber = hostMsg.ItemNumber,
                            ItemDescription = hostMsg.ItemDescription,
                            Qty1 = hostMsg.Quantity.ToString(),
                            Lot = hostMsg.LotNumber,
                            Serial = hostMsg.SerialNumber,
                            Location1 = hostMsg.Location,
                            User = hostMsg.User,
                            Device = dev.Data.Name,
                            Type = HistoryLogRecordType.PoPutawayComplete,
                            RecordDateTime = DateTimeHelper.ConvertToTimeZone(DateTime.UtcNow, Settings),
                            DateTime1 = hostMsg.ProductionDate,
                            UOM = hostMsg.UOM.ToUOMString(),
                            Attributes = hostMsg.HostId
                        };

                        DB2.HistoryLogs.Add(history);
                        DB2.SaveChanges();
                    }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError(ex.ToString());
                    }
                });

                t.Start();

                // The host is notified after the save. If it reports failure, the device gets the
                // host's error, but the putaway and inventory change are already committed.
                HostServiceResponse result = HostService.SendPoPutaway(hostMsg);
                if (!result.Successful)
                {
                    return Json(JsonResponse.Error(result.ErrorMessage));
                }
                return Json(JsonResponse.Success(), JsonRequestBehavior.AllowGet);
            }
        }
    }
}

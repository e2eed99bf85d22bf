/*
 * Web API endpoint that imports one order with its lines. It refuses a blank or already used order
 * number and builds the OrderHeader from the import. It finds or creates the zone, area, vendor,
 * batch, items and pick locations the order names, but requires the cart type and compartment to
 * exist already. Everything is written in one SaveChanges. Afterwards the order may be converted
 * from eaches to cases, have pre-picks rebuilt for its items, and be allocated; each of these
 * steps needs the saved Ids. Results come back as an ImportResponse, with ErrorCode 1 for invalid
 * data and 2 for a duplicate order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web.Http;
using TabletDirector.Helpers;
using TabletDirector.LocalServices;
using TabletDirector.Models;
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ImportModels;

namespace TabletDirector.Controllers
{
    public class OrderApiController : ApiController
    {
        private ILoggerService Logger { get; set; }
        private IPrePickService PrePickService { get; set; }
        private DataContext db { get; set; }
        private IAllocationService AllocationService { get; set; }
        private OrderService OrderService { get; set; }
        private HostService HostService { get; set; }

        public OrderApiController(ILoggerService logService, IPrePickService prePickService, DataContext _db, IAllocationService allocationService,
            OrderService orderService, HostService hostService)
        {
            Logger = logService;
            PrePickService = prePickService;
            db = _db;
            AllocationService = allocationService;
            OrderService = orderService;
            HostService = hostService;
        }

        /// <summary>
        /// Adds a new order with its lines. Items, pick locations, zones, area, vendor and batch
        /// named by the order are found by name, and made when missing (a cart type or compartment
        /// must exist). An order number already in use is refused.
        /// </summary>
        [HttpPost]
        public ImportResponse AddOrder(ImportOrderHeader order)
        {
            if (order == null)
            {
                return new ImportResponse() { ErrorCode = 1, Message = "Passed null data" };
            }

            // Model-binding errors are joined into one message, each followed by two spaces.
            if (!this.ModelState.IsValid)
            {
                var sb = new StringBuilder();
                foreach (var e in this.ModelState.Values.SelectMany(e => e.Errors))
                {
                    sb.Append(e.ErrorMessage + "  ");
                }
                return new ImportResponse() { ErrorCode = 1, Message = sb.ToString() };
            }

            // bool.Parse throws when LogImportData is missing or is not true/false.
            if (bool.Parse(ConfigurationManager.AppSettings["LogImportData"]))
            {
                Logger.Debug("AddOrder called:\n{0}", JSONHelper.ToJSON(order));
            }

            if (String.IsNullOrWhiteSpace(order.OrderNumber))
            {
                return new ImportResponse() { ErrorCode = 1, Message = "Order number cannot be blank" };
            }

            // A duplicate number returns ErrorCode 2, not the 1 used by other refusals, so callers
            // can tell an already imported order from bad data.
            if (db.OrderHeaders.Any(o => o.OrderNumber == order.OrderNumber))
            {
                return new ImportResponse() { ErrorCode = 2, Message = "Order:" + order.OrderNumber + " already exists" };
            }

            // Status and pick method are converted through int, so the import enums must share
            // numeric values with the database enums. A missing ship or create time defaults to
            // now.
            var orderHeader = new OrderHeader()
            {
                OrderNumber = order.OrderNumber,
                OrderStatus = (OrderStatus)(int)order.OrderStatus,
                OrderPickMethod = (OrderPickMethod)(int)order.PickMethod,
                Sequence = order.Sequence,
                Notes = order.Notes,
                Barcode = order.Barcode,
                ExternalId = order.ExternalId,
                SystemDefinedField = order.SystemDefinedField,
                ECommerceShop = order.ECommerceShop,
                PickZoneName = order.PickZoneName,
                ShipMethod = order.ShipMethod,
                ShipDateTime = order.ShipDateTime ?? DateTime.Now,
                CreateDateTime = order.CreateDateTime ?? DateTime.Now,
                CustomerNumber = order.CustomerNumber,
                CustomerName = order.CustomerName,
                CustomerAddress = order.CustomerAddress,
                CustomerCity = order.CustomerCity,
                CustomerState = order.CustomerState,
                CustomerZip = order.CustomerZip,
                CustomerCountry = order.CustomerCountry,
                StopNumber = order.StopNumber,
                ProNumber = order.ProNumber,
                BOLNumber = order.BOLNumber,
                IsVerified = order.IsVerified,
                IsPacked = order.IsPacked,
                UseLIFO = order.UseLIFO,
                CanConvertToEaches = order.AllowCaseToEachConversion,
                CustomField1 = order.CustomField1,
                CustomField2 = order.CustomField2,
                CustomField3 = order.CustomField3,
                CustomField4 = order.CustomField4,
                CustomField5 = order.CustomField5,
                OrderDetails = new List<OrderDetail>()
            };

            if (!string.IsNullOrWhiteSpace(order.PickZoneName))
            {
                orderHeader.Zone = GetZone(order.PickZoneName);
            }

            if (!string.IsNullOrWhiteSpace(order.PickAreaName))
            {
                // Areas match case-insensitively and ignore surrounding spaces, so " north " finds
                // "NORTH". Vendors and batches need an exact name match. A new area keeps the name
                // exactly as sent.
                orderHeader.Area = db.Areas.FirstOrDefault(a => a.Name.ToUpper().Trim() == order.PickAreaName.ToUpper().Trim())
                                   ?? db.Areas.Add(new Area() { Name = order.PickAreaName });
            }

            if (!string.IsNullOrWhiteSpace(order.VendorName))
            {
                orderHeader.Vendor = db.Vendors.FirstOrDefault(v => v.VendorName == order.VendorName)
                                     ?? db.Vendors.Add(new Vendor() { VendorName = order.VendorName });
            }

            // Cart types and compartments are never created: an unknown name stops the import
            // before anything is saved.
            if (!string.IsNullOrWhiteSpace(order.CartTypeName))
            {
                var cartType = db.CartTypes.FirstOrDefault(c => c.Name == order.CartTypeName);
                if (cartType == null)
                {
                    return new ImportResponse() { ErrorCode = 1, Message = "Cart Type:" + order.CartTypeName + " does not exist" };
                }
                orderHeader.CartType = cartType;
                if (!string.IsNullOrWhiteSpace(order.CompartmentName))
                {
                    orderHeader.CartCompartment = cartType.CartCompartments.FirstOrDefault(c => c.CompartmentName == order.CompartmentName);
                    if (orderHeader.CartCompartment == null)
                    {
                        return new ImportResponse() { ErrorCode = 1, Message = "Compartment:" + order.CompartmentName + " does not exist on " + order.CartTypeName };
                    }
                }
            }

            // A new batch takes BatchSequence; an existing batch keeps its own sequence.
            if (!string.IsNullOrWhiteSpace(order.BatchName))
            {
                orderHeader.Batch = db.Batches.FirstOrDefault(b => b.Name == order.BatchName)
                                    ?? db.Batches.Add(new Batch() { Name = order.BatchName, Sequence = order.BatchSequence });
            }

            // Line Sequence follows the order of the import list (0, 1, 2, ...) regardless of
            // LineNumber.
            int sequence = 0;
            foreach (var line in order.OrderDetails)
            {
                var itemMaster = db.ItemMasters.FirstOrDefault(i => i.ItemNumber == line.ItemNumber);
                if (itemMaster == null)
                {
                    // The database is searched first, then items added earlier in this import. Two
                    // lines with the same new item number therefore share one new ItemMaster,
                    // whose fields come from the first such line. An existing item is never
                    // updated here.
                    itemMaster = db.ItemMasters.Local.FirstOrDefault(i => i.ItemNumber == line.ItemNumber)
                                 ?? db.ItemMasters.Add(new ItemMaster()
                                 {
                                     ItemNumber = line.ItemNumber,
                                     ItemDescription = line.ItemDescription,
                                     RequireLotNumber = line.ItemRequiresLot,
                                     RequireSerialNumber = line.ItemRequiresSerial,
                                     RequireProductionDate = line.ItemRequiresProductionDate,
                                     HasAttributes = line.ItemRequiresAttributes,
                                     CaseQuantity = line.ItemCaseQuantity,
                                     CreateDateTime = DateTime.Now,
                                     UpdatedDateTime = DateTime.Now,
                                     LastPickedDateTime = DateTime.Now
                                 });
                }

                var detail = new OrderDetail()
                {
                    LineNumber = line.LineNumber,
                    Sequence = sequence++,
                    ItemMaster = itemMaster,
                    Quantity = line.Quantity,
                    UnitOfMeasure = line.UOM,
                    Notes = line.LineNotes,
                    HostId = line.HostId,
                    PresentationPriority = line.PresentationPriority,
                    Color = (int)line.PresentationColor,
                    Status = OrderDetailStatus.Available,
                    OrderDetailPicks = new List<OrderDetailPick>()
                };

                // Pick locations are found the same way: the database first, then locations added
                // for earlier lines. A new location displays PickLocationDisplay, or its name when
                // that is blank. It takes the line's PickSequence and Zone and allows multiple
                // items.
                if (!string.IsNullOrWhiteSpace(line.PickLocation))
                {
                    detail.PickLocation = db.Locations.FirstOrDefault(l => l.Name == line.PickLocation)
                                          ?? db.Locations.Local.FirstOrDefault(l => l.Name == line.PickLocation)
                                          ?? db.Locations.Add(new Location()
                                          {
                                              Name = line.PickLocation,
                                              DisplayName = string.IsNullOrWhiteSpace(line.PickLocationDisplay) ? line.PickLocation : line.PickLocationDisplay,
                                              PickSequence = line.PickSequence,
                                              MultipleItems = true,
                                              Zone = string.IsNullOrWhiteSpace(line.Zone) ? null : GetZone(line.Zone)
                                          });
                }

                // An unknown device name leaves the line without a device rather than failing the
                // import.
                if (!string.IsNullOrWhiteSpace(line.Device))
                {
                    detail.Device = db.Devices.FirstOrDefault(d => d.Name == line.Device);
                }

                // Only items already in the database (Id not 0) are checked for pre-pick.
                // NeedsPrePick receives a throwaway OrderDetail holding just the item. A line that
                // requires a pre-pick records the item's home location id.
                if (itemMaster.Id != 0 && PrePickService.NeedsPrePick(new OrderDetail() { ItemMaster = itemMaster }))
                {
                    detail.PrePickStatus = OrderDetailPrePickStatus.Required;
                    detail.HomeLocationId = itemMaster.HomeLocationId;
                }

                orderHeader.OrderDetails.Add(detail);
            }

            // Adding the header also adds its lines and every new related entity, so all of them
            // go in one save.
            db.OrderHeaders.Add(orderHeader);
            try
            {
                db.SaveChanges();
            }
            catch (System.Data.Entity.Validation.DbEntityValidationException ex)
            {
                // Validation failures are reported the same way as in the item import; other
                // exceptions propagate.
                var allMessages = string.Join(", ", ex.EntityValidationErrors.SelectMany(eve => eve.ValidationErrors)
                    .Select(ve => String.Format("Property: {0} Error: {1}", ve.PropertyName, ve.ErrorMessage)));
                Logger.Error(allMessages);
                return new ImportResponse() { ErrorCode = 1, Message = allMessages };
            }

            // These steps run after the save because they take the order's new Id. A failure in
            // them is not caught here, and the order stays saved.
            if (order.CaseConvert)
            {
                OrderService.ConvertEachesToCases(orderHeader.Id);
            }

            if (orderHeader.OrderDetails.Any(od => od.PrePickStatus == OrderDetailPrePickStatus.Required))
            {
                // ItemMasterId is filled in by the save, so pre-picks are rebuilt for the real,
                // distinct item Ids on the order.
                PrePickService.BuildAvailablePrePicks(null, orderHeader.OrderDetails.Select(od => od.ItemMasterId).Distinct().ToList());
            }

            if (order.DoAllocateNow)
            {
                AllocationService.AllocateOrder(orderHeader.Id);
            }

            return new ImportResponse() { ErrorCode = 0, Message = "Success" };
        }

        private Zone GetZone(string name)
        {
            // Works like the item import's zone lookup but only for pick zones. Context-tracked
            // zones are checked first, so one name used by the header and by several lines yields
            // a single new zone.
            var zone = db.Zones.Local.FirstOrDefault(z => z.Name == name && z.Type == ZoneType.Pick)
                       ?? db.Zones.Where(z => z.Name == name).ToList().FirstOrDefault(z => z.Type == ZoneType.Pick);
            if (zone == null)
            {
                zone = new Zone() { Name = name, Type = ZoneType.Pick };
                db.Zones.Add(zone);
            }
            return zone;
        }
    }
}

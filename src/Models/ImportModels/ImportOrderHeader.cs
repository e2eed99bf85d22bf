/*
 * Defines the import shapes for items, locations and orders, and converts them to and from flat
 * CSV rows. Items and orders each have a nested form (a master or header owning lists) and a flat
 * form with one value per column. ToCSV expands the nested form into flat rows through AutoMapper
 * and writes each public property of the flat type. CreateImportItems and CreateImportOrderHeaders
 * fold parsed flat rows back into nested objects by matching trimmed item or order numbers.
 * Locations are already flat and write their own properties directly, and every conversion builds
 * a fresh mapper configuration per call, so no mapping state is shared between calls.
 */
using Kendo.DynamicLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using AutoMapper;
using TabletDirector.Models.Enums;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.ImportModels
{

    /// <summary>
    /// Nested form of an item: one object per item number, carrying its aliases, dedicated
    /// locations and restricted zones as lists that flatten into several CSV rows.
    /// </summary>
    public class ImportItemMaster
    {
        /// <summary>
        /// Creates the three lists empty so CreateImportItems can add entries to them without null
        /// checks.
        /// </summary>
        public ImportItemMaster()
        {
            ItemAliasValues = new List<ItemAliasImport>();
            RestrictToZones = new List<string>();
            DedicatedLocations = new List<string>();
        }

        [Required, SampleData("ItemABC")]
        public string ItemNumber { get; set; }

        [SampleData("My item description")]
        public string ItemDescription { get; set; }

        [SampleData(1.5f)]
        public float ItemWeight { get; set; }

        [SampleData(2.1f)]
        public float ItemCube { get; set; }

        [SampleData("http://imageurl.png")]
        public string ImageUrl { get; set; }

        [SampleData(1)]
        public int MinQuantity { get; set; }

        [SampleData(1)]
        public int ReplenishQuantity { get; set; }

        [SampleData(1)]
        public int MinQuantity_M { get; set; }

        [SampleData(1)]
        public int ReplenishQuantity_M { get; set; }

        public string ReplenishmentZone { get; set; }

        [SampleData("dept01")]
        public string Department { get; set; }

        [SampleData("LOC001")]
        public string HomeLocation { get; set; }

        [SampleData("ZoneA")]
        public string Zone { get; set; }

        [SampleData("Item")]
        public string MasterItem { get; set; }

        [SampleData(false)]
        public bool EnableReplenish { get; set; }

        [SampleData(false)]
        public bool RequireLotNumber { get; set; }

        [SampleData(false)]
        public bool RequireSerialNumber { get; set; }

        [SampleData(false)]
        public bool RequireProuctionDate { get; set; }

        [SampleData("Data1")]
        public string CustomField1 { get; set; }
        [SampleData("Data2")]
        public string CustomField2 { get; set; }
        [SampleData("Data3")]
        public string CustomField3 { get; set; }
        [SampleData("Data4")]
        public string CustomField4 { get; set; }

        [SampleData(0.15f)]
        public float ItemUnitCost { get; set; }

        public List<string> DedicatedLocations { get; set; }

        public List<string> RestrictToZones { get; set; }

        [SampleData("PutZoneA")]
        public string PutawayZone { get; set; }


        [SampleData(100)]
        public int CaseQuantity { get; set; }

        /// <summary>
        /// Each alias becomes its own flat row in ToCSV, carrying ItemAlias and
        /// ItemAliasDescription.
        /// </summary>
        public List<ItemAliasImport> ItemAliasValues { get; set; }

        public override string ToString()
        {
            return ItemNumber;
        }

        /// <summary>
        /// Column names come from FlatImportItem, not this class, because ToCSV writes flattened
        /// rows. Both methods walk GetProperties on the same type, which is what keeps header names
        /// aligned with row values.
        /// </summary>
        public string ToHeaderCSV()
        {
            Type t = typeof(FlatImportItem);
            StringBuilder sb = new StringBuilder();
            var properties = t.GetProperties();
            foreach (var prop in properties)
            {
                sb.Append(prop.Name + ",");
            }
            // Drops the comma after the last name before the line break.
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine();

            return sb.ToString();
        }

        public string ToCSV()
        {
            var t = typeof(FlatImportItem);
            StringBuilder sb = new StringBuilder();


            // One CSV line per flat item; an item with no aliases, locations or zones still yields
            // one line.
            var flatItems = ToFlatImportItems();
            foreach (var item in flatItems)
            {
                var properties = t.GetProperties();
                foreach (var prop in properties)
                {
                    if (prop.PropertyType == typeof(string))
                    {
                        // Strings are wrapped in quotes and embedded quotes are doubled, so a
                        // value holding a quote keeps the row layout.
                        sb.Append("\"" + Convert.ToString(prop.GetValue(item, null)).Replace("\"", "\"\"") + "\"" + ",");
                    }
                    else if (prop.PropertyType == typeof(UOM))
                    {
                        sb.Append("\"" + prop.GetValue(item, null) + "\"" + ",");
                    }
                    else
                    {
                        // The non-string columns of FlatImportItem are nullable numbers and flags,
                        // each mapped from a non-nullable member of ImportItemMaster, so they
                        // carry a value when written here.
                        sb.Append(prop.GetValue(item, null).ToString() + ",");
                    }
                }
                // Drops the trailing comma of the row before its line break.
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds one flat row per alias, then per dedicated location, then per restricted zone, so
        /// a row carries at most one of those list values. Example: two aliases, one location and
        /// no zones give three rows, the first two with ItemAlias set and DedicatedLocation empty,
        /// the third with only DedicatedLocation set. When all three lists are empty, the single
        /// unmodified mapping is returned.
        /// </summary>
        private List<FlatImportItem> ToFlatImportItems()
        {
            // The configuration is rebuilt on every call and defines only the master-to-flat map.
            var Mapper = new MapperConfiguration(cfg => cfg.CreateMap<ImportItemMaster, FlatImportItem>()).CreateMapper();

            var returnValue = new List<FlatImportItem>();

            var item = Mapper.Map<ImportItemMaster, FlatImportItem>(this);

            if (this.ItemAliasValues != null && this.ItemAliasValues.Count > 0)
            {
                foreach (var alias in this.ItemAliasValues)
                {
                    item.ItemAlias = alias.Value;
                    item.ItemAliasDescription = alias.Description;
                    returnValue.Add(item);
                    // Remapping after each add gives the next row its own object; reusing item
                    // would make every added row share the last value written into it.
                    item = Mapper.Map<ImportItemMaster, FlatImportItem>(this);
                }
            }

            if (this.DedicatedLocations != null && this.DedicatedLocations.Count > 0)
            {
                foreach (var loc in this.DedicatedLocations)
                {
                    item.DedicatedLocation = loc;
                    returnValue.Add(item);
                    item = Mapper.Map<ImportItemMaster, FlatImportItem>(this);
                }
            }

            if (this.RestrictToZones != null && this.RestrictToZones.Count > 0)
            {
                foreach (var zone in this.RestrictToZones)
                {
                    item.RestrictZone = zone;
                    returnValue.Add(item);
                    item = Mapper.Map<ImportItemMaster, FlatImportItem>(this);
                }
            }

            // If no list produced rows, the plain mapping becomes the item's only row.
            if (returnValue.Count == 0)
                returnValue.Add(item);

            return returnValue;
        }
    }

    /// <summary>
    /// Flat form of an item: one CSV row holding the item fields plus at most one alias, dedicated
    /// location or restricted zone. Members are nullable so a column can hold no value.
    /// </summary>
    public class FlatImportItem
    {
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public float? ItemWeight { get; set; }
        public float? ItemCube { get; set; }
        public string ImageUrl { get; set; }
        public string Department { get; set; }
        public string HomeLocation { get; set; }
        public string Zone { get; set; }

        public string RestrictZone { get; set; }

        public bool? RequireLotNumber { get; set; }
        public bool? RequireSerialNumber { get; set; }
        public string PutawayZone { get; set; }

        public bool? RequireProuctionDate { get; set; }
        public bool? EnableReplenish { get; set; }
        public int? MinQuantity { get; set; }
        public int? ReplenishQuantity { get; set; }
        public int? MinQuantity_M { get; set; }
        public int? ReplenishQuantity_M { get; set; }

        public string ReplenishmentZone { get; set; }
        public string DedicatedLocation { get; set; }

        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }

        public int? CaseQuantity { get; set; }
        public string ItemAlias { get; set; }
        public string ItemAliasDescription { get; set; }

        /// <summary>
        /// Folds rows back into items in order of first appearance of each item number. The first
        /// row for a number supplies the item's scalar fields; every row, including that first one,
        /// adds its alias, location and zone if present. Example: rows (A, alias 111), (A, location
        /// L1), (B) give two items, A with one alias and one location, B with empty lists.
        /// </summary>
        public static List<ImportItemMaster> CreateImportItems(List<FlatImportItem> flatList)
        {
            var items = new List<ImportItemMaster>();

            var Mapper = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<FlatImportItem, ImportItemMaster>();

                // Applies to every mapped string member: values are trimmed and null becomes an
                // empty string.
                cfg.CreateMap<string, string>().ConvertUsing(s => s != null ? s.Trim() : "");
            }).CreateMapper();

            foreach (var flat in flatList)
            {
                // The match compares the row value trimmed the same way the string map trims the
                // stored ItemNumber, so outer spaces do not start a separate item.
                var item = items.FirstOrDefault(x => x.ItemNumber == (flat.ItemNumber ?? "").Trim());
                if (item == null)
                {
                    item = Mapper.Map<FlatImportItem, ImportItemMaster>(flat);
                    items.Add(item);
                }

                if (!string.IsNullOrWhiteSpace(flat.ItemAlias))
                {
                    // A blank description defaults to UPC; the alias value itself is stored as
                    // given, untrimmed, since it does not pass through the mapper.
                    string aliasDesc = !string.IsNullOrWhiteSpace(flat.ItemAliasDescription) ? flat.ItemAliasDescription : "UPC";
                    var itemAlias = new ItemAliasImport() { Value = flat.ItemAlias, Description = aliasDesc };
                    item.ItemAliasValues.Add(itemAlias);
                }

                // Dedicated locations and zones are added untrimmed as well, and a value repeated
                // across rows is added each time.
                if(!string.IsNullOrWhiteSpace(flat.DedicatedLocation))
                {
                    item.DedicatedLocations.Add(flat.DedicatedLocation);
                }

                if (!string.IsNullOrWhiteSpace(flat.RestrictZone))
                {
                    item.RestrictToZones.Add(flat.RestrictZone);
                }
            }
            return items;
        }
    }

    /// <summary>
    /// One alias value with its description; CreateImportItems sets the description to UPC when a
    /// row leaves it blank.
    /// </summary>
    public class ItemAliasImport
    {
        public string Value { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Location record that is already flat: ToHeaderCSV and ToCSV reflect over its own properties,
    /// so one location is one CSV line.
    /// </summary>
    public class ImportLocation
    {
        [Required, SampleData("LOC001")]
        public string Name { get; set; }

        [Required, SampleData("LOC-001")]
        public string DisplayName { get; set; }

        [SampleData(ImportLocationType.Pick)]
        public ImportLocationType? LocationType { get; set; }

        [SampleData("ZoneA")]
        public string Zone { get; set; }

        [SampleData(99)]
        public int? PickSequence { get; set; }

        [SampleData(99)]
        public int? AllocationSequence { get; set; }

        [SampleData(99)]
        public int? PutawaySequence { get; set; }

        [SampleData(true)]
        public bool? MultipleItems { get; set; }

        [SampleData(false)]
        public bool? PickLast { get; set; }

        [SampleData(false)]
        public bool? EnableReplenish { get; set; }

        [SampleData("PutZoneA")]
        public string PutawayZone { get; set; }
        [SampleData("Area1")]
        public string AreaName { get; set; }

        [SampleData(ImportLocationSize.S1)]
        public ImportLocationSize? LocationSize { get; set; }

        [SampleData("Row 1")]
        public string Group { get; set; }

        public override string ToString()
        {
            return Name.ToString();
        }

        /// <summary>
        /// Uses the runtime type, so a derived class would write its added properties too, in the
        /// order GetProperties returns them.
        /// </summary>
        public string ToHeaderCSV()
        {
            Type t = GetType();
            StringBuilder sb = new StringBuilder();
            var properties = t.GetProperties();
            foreach (var prop in properties)
            {
                sb.Append(prop.Name + ",");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine();

            return sb.ToString();
        }

        public string ToCSV()
        {
            Type t = GetType();
            StringBuilder sb = new StringBuilder();
            var properties = t.GetProperties();
            foreach (var prop in properties)
            {
                if (prop.PropertyType == typeof(string))
                {
                    sb.Append("\"" + Convert.ToString(prop.GetValue(this, null)).Replace("\"", "\"\"") + "\"" + ",");
                }
                else
                {
                    // Non-string values are joined by concatenation, so a null nullable writes an
                    // empty column and defined enum values write their names.
                    sb.Append(prop.GetValue(this, null) + ",");
                }
            }
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine();

            return sb.ToString();
        }
    }

    /// <summary>
    /// Nested form of an order: header fields plus its detail lines, expanded by ToCSV into one
    /// flat row per line.
    /// </summary>
    public class ImportOrderHeader
    {
        /// <summary>
        /// Sequence starts at 10 for objects built here, unlike the sample value of 1; the detail
        /// list starts empty.
        /// </summary>
        public ImportOrderHeader()
        {
            OrderDetails = new List<ImportOrderDetail>();
            this.Sequence = 10;
        }

        [SampleData(1)]
        public int Id { get; set; }

        [Required, SampleData("ORD001")]
        public string OrderNumber { get; set; }

        [SampleData(1)]
        public int Sequence { get; set; }

        [SampleData("STOP01")]
        public string StopNumber { get; set; }

        [SampleData("BOL0010")]
        public string BOLNumber { get; set; }

        [SampleData("987654321")]
        public string ProNumber { get; set; }

        [SampleData("Acme Inc.")]
        public string CustomerName { get; set; }

        [SampleData("9874")]
        public string CustomerNumber { get; set; }

        [SampleData("123 Sesame Street")]
        public string CustomerAddress { get; set; }

        [SampleData("Salt Lake City")]
        public string CustomerCity { get; set; }

        [SampleData("UT")]
        public string CustomerState { get; set; }

        [SampleData("84119")]
        public string CustomerZip { get; set; }

        [SampleData("USA")]
        public string CustomerCountry { get; set; }

        [Required, SampleData(ImportOrderStatus.Available)]
        public ImportOrderStatus OrderStatus { get; set; }

        /// <summary>
        /// IsNullable makes XmlSerializer write a nil element for a missing date instead of leaving
        /// the element out.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public DateTime? CreateDateTime { get; set; }

        [XmlElement(IsNullable = true)]
        public DateTime? ShipDateTime { get; set; }

        [SampleData("This order needs to ship quickly!")]
        public string Notes { get; set; }

        [SampleData("VEND01")]
        public string VendorName { get; set; }

        [SampleData("BATCH01"), RequiredIfNotEmpty("CompartmentName")]
        public string BatchName { get; set; }

        [SampleData("A1"), RequiredIfNotEmpty("BatchName")]
        public string CompartmentName { get; set; }

        [SampleData("dynamic"), RequiredIfNotEmpty("CompartmentName")]
        public string CartTypeName { get; set; }

        [SampleData(1)]
        public int BatchSequence { get; set; }

        [SampleData("ZoneA")]
        public string PickZoneName { get; set; }
        [SampleData("Area1")]
        public string PickAreaName { get; set; }
        [SampleData(ImportOrderPickMethod.Either)]
        public ImportOrderPickMethod PickMethod { get; set; }

        [SampleData(true)]
        public bool DoAllocateNow { get; set; }

        [SampleData("2 Day Ground")]
        public string ShipMethod { get; set; }
        [SampleData("Fedex")]
        public string ShippingCarrier { get; set; }

        [SampleData("Data1")]
        public string CustomField1 { get; set; }
        [SampleData("Data2")]
        public string CustomField2 { get; set; }
        [SampleData("Data3")]
        public string CustomField3 { get; set; }
        [SampleData("Data4")]
        public string CustomField4 { get; set; }

        [XmlElement(IsNullable = true)]
        public DateTime? CustomField5 { get; set; }

        [SampleData("Shopify")]
        public string ECommerceShop { get; set; }

        [SampleData("test123")]
        public string SystemDefinedField { get; set; }

        [SampleData("test123")]
        public string Barcode { get; set; }
        [SampleData(false)]
        public bool UseLIFO { get; set; }
        [SampleData(false)]
        public bool IsVerified { get; set; }
        [SampleData(false)]
        public bool IsPacked { get; set; }
        [SampleData("#123456")]
        public string ExternalId { get; set; }
        [SampleData(true)]
        public bool CaseConvert { get; set; }
        [SampleData(true)]
        public bool AllowCaseToEachConversion { get; set; }

        /// <summary>
        /// An order with no details produces no CSV rows, because ToCSV writes one row per detail.
        /// </summary>
        [Required]
        public List<ImportOrderDetail> OrderDetails { get; set; }

        public override string ToString()
        {
            // Reads as, for example, ORD001 x 3 lines for an order with three details.
            return $"{OrderNumber} x {OrderDetails.Count} lines";
        }

        /// <summary>
        /// Header columns are FlatImportOrder's properties, the same type ToCSV reflects over for
        /// each row; the trailing comma is trimmed.
        /// </summary>
        public string ToHeaderCSV()
        {
            Type t = typeof(FlatImportOrder);
            StringBuilder sb = new StringBuilder();
            var properties = t.GetProperties();
            foreach (var prop in properties)
            {
                sb.Append(prop.Name + ",");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Writes one line per detail, each repeating the header fields. Strings are quoted with
        /// inner quotes doubled; other values are concatenated, so a null becomes an empty column.
        /// OrderStatus and PickMethod come out as numbers because the flat type holds them as int.
        /// </summary>
        public string ToCSV()
        {
            var t = typeof(FlatImportOrder);
            StringBuilder sb = new StringBuilder();

            var orders = ToFlatImportOrders();

            foreach (var order in orders)
            {
                var properties = t.GetProperties();
                foreach (var prop in properties)
                {
                    if (prop.PropertyType == typeof(string))
                    {
                        sb.Append("\"" + Convert.ToString(prop.GetValue(order, null)).Replace("\"", "\"\"") + "\"" + ",");
                    }
                    else
                    {
                        sb.Append(prop.GetValue(order, null) + ",");
                    }
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// For each detail, a new flat row is mapped from the detail first and the header is then
        /// mapped onto that same object, so every row holds both line and order fields. Example: a
        /// header with two details yields two rows sharing OrderNumber and the customer fields and
        /// differing in the line fields.
        /// </summary>
        private List<FlatImportOrder> ToFlatImportOrders()
        {
            var Mapper = new MapperConfiguration(cfg => {
            // Enums are cast to int because the matching flat columns are int?.
            cfg.CreateMap<ImportOrderHeader, FlatImportOrder>()
                .ForMember(dest => dest.OrderStatus, opt => opt.MapFrom(src => (int)src.OrderStatus))
                .ForMember(dest => dest.PickMethod, opt => opt.MapFrom(src => (int)src.PickMethod));


            // The ItemUPC column takes only the first alias, or null when the list is null or
            // empty; further aliases are not written.
            cfg.CreateMap<ImportOrderDetail, FlatImportOrder>()
               .ForMember(dest => dest.ItemUPC, opt => opt.MapFrom(src => src.ItemAliases != null ? src.ItemAliases.FirstOrDefault() : null));

            cfg.CreateMap<ImportOrderHeader, List<FlatImportOrder>>().ConvertUsing((orh, dest, ctx) =>
            {
                return orh.OrderDetails.Select(od =>
                {
                    // The second argument is the row already filled from the detail, so this call
                    // writes header members into it rather than creating a new object.
                    return ctx.Mapper.Map<ImportOrderHeader, FlatImportOrder>(orh,ctx.Mapper.Map<FlatImportOrder>(od));
                }).ToList();
            });
            }).CreateMapper();

            return Mapper.Map<ImportOrderHeader, List<FlatImportOrder>>(this);
        }
    }

    #region Flat Import Order
    /// <summary>
    /// Flat form of an order line: each row repeats its order's header fields next to one line's
    /// fields, with nullable members so columns can be left blank.
    /// </summary>
    public class FlatImportOrder
    {
        public string OrderNumber { get; set; }
        public int? Sequence { get; set; }
        public string StopNumber { get; set; }
        public string BOLNumber { get; set; }
        public string ProNumber { get; set; }

        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerCity { get; set; }
        public string CustomerState { get; set; }
        public string CustomerZip { get; set; }
        public string CustomerCountry { get; set; }

        public int? OrderStatus { get; set; }
        public DateTime? ShipDateTime { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public string Notes { get; set; }
        public string VendorName { get; set; }

        public string BatchName { get; set; }
        public string CompartmentName { get; set; }
        public string CartTypeName { get; set; }
        public int? BatchSequence { get; set; }

        public string PickZoneName { get; set; }
        public string PickAreaName { get; set; }
        public int? PickMethod { get; set; }

        public string ShipMethod { get; set; }
        public int? LineNumber { get; set; }
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }


        public double? Quantity { get; set; }
        public UOM? UOM { get; set; }
        public string PickLocation { get; set; }
        public string PickLocationDisplay { get; set; }
        public int? PickSequence { get; set; }
        public string Zone { get; set; }
        public string LineNotes { get; set; }
        public bool? ItemRequiresLot { get; set; }
        public bool? ItemRequiresSerial { get; set; }
        public bool? ItemRequiresProductionDate { get; set; }
        public string ItemUPC { get; set; }
        public bool? DoAllocateNow { get; set; }
        public bool? CaseConvert { get; set; }
        public bool? AllowCaseToEachConversion { get; set; }

        public bool? UseLIFO { get; set; }
        public string ExternalId { get; set; }
        public string ShippingCarrier { get; set; }

        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }

        public DateTime? CustomField5 { get; set; }

        public int PresentationPriority { get; set; }



        public PresentationColor PresentationColor { get; set; }
        /// <summary>
        /// Groups rows into headers by trimmed OrderNumber in order of first appearance. The first
        /// row of each order supplies the header fields, later rows leave them unchanged, and every
        /// row, including the first, becomes a detail line.
        /// </summary>
        public static List<ImportOrderHeader> CreateImportOrderHeaders(List<FlatImportOrder> flatList)
        {

            var headers = new List<ImportOrderHeader>();

            var Mapper = new MapperConfiguration(cfg => {
            cfg.CreateMap<FlatImportOrder, ImportOrderHeader>();
            cfg.CreateMap<FlatImportOrder, ImportOrderDetail>();

            // Trims every mapped string but, unlike the item mapper, leaves null as null.
            cfg.CreateMap<string, string>().ConvertUsing((s, d) =>
            {
                if (s == null) { return null; }
                return s.Trim();
            });
            }).CreateMapper();

            foreach (FlatImportOrder flat in flatList)
            {
                // Compares the trimmed row value with the trimmed stored number, so outer spaces
                // do not split one order into two headers.
                ImportOrderHeader header = headers.FirstOrDefault(o => o.OrderNumber == flat.OrderNumber?.Trim());
                if (header == null)
                {
                    header = Mapper.Map<FlatImportOrder, ImportOrderHeader>(flat);
                    headers.Add(header);
                }

                ImportOrderDetail detail = Mapper.Map<FlatImportOrder, ImportOrderDetail>(flat);

                // A LineNumber of 0 is replaced with the next position in this order. Example:
                // rows carrying line numbers 5 and 0 end up as 5 and 2, since the second row sees
                // one existing detail.
                if (detail.LineNumber == 0)
                {
                    detail.LineNumber = header.OrderDetails.Count + 1;
                }

                if (detail.PickSequence == 0)
                {
                    detail.PickSequence = detail.LineNumber;
                }

                // The UPC is stored as given, untrimmed, in the alias list the detail's
                // constructor creates.
                if (!string.IsNullOrWhiteSpace(flat.ItemUPC))
                {
                    detail.ItemAliases.Add(flat.ItemUPC);
                }
                header.OrderDetails.Add(detail);
            }

            return headers;
        }
    }
    #endregion

    /// <summary>
    /// One order line; the constructor gives each line an empty alias list and Each as its unit.
    /// </summary>
    public class ImportOrderDetail
    {
        public ImportOrderDetail()
        {
            ItemAliases = new List<string>();
            UOM = Enums.UOM.Each;
        }
        public int Id { get; set; }

        /// <summary>
        /// Range limits line numbers to 1 through 9999999; CreateImportOrderHeaders replaces a 0
        /// before the detail is stored.
        /// </summary>
        [Required, Range(1, 9999999), SampleData(1)]
        public int LineNumber { get; set; }

        [Required, SampleData("ItemABC")]
        public string ItemNumber { get; set; }

        [Required, SampleData(3)]
        public int Quantity { get; set; }

        [SampleData(1)]
        public Enums.UOM UOM { get; set; }

        [SampleData("My item description")]
        public string ItemDescription { get; set; }

        [SampleData("LOC001")]
        public string PickLocation { get; set; }

        [SampleData("LOC-001")]
        public string PickLocationDisplay { get; set; }

        [SampleData(57)]
        public int PickSequence { get; set; }

        [SampleData("ZoneA")]
        public string Zone { get; set; }

        [SampleData("Notes for the line")]
        public string LineNotes { get; set; }

        [SampleData("Assigned Device")]
        public string Device { get; set; }

        [SampleData(false)]
        public bool ItemRequiresLot { get; set; }

        [SampleData(false)]
        public bool ItemRequiresSerial { get; set; }

        [SampleData(false)]
        public bool ItemRequiresProductionDate { get; set; }

        [SampleData(false)]
        public bool ItemRequiresAttributes { get; set; }

        [SampleData(100)]
        public int? ItemCaseQuantity { get; set; }

        public List<string> ItemAliases { get; set; }

        [SampleData(0)]
        public int PresentationPriority { get; set; }
        [SampleData(PresentationColor.C1)]
        public PresentationColor PresentationColor { get; set; }

        [SampleData("")]
        public string HostId { get; set;
        }
    }
}

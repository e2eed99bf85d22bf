/*
 * Holds a record of settings covering allocation, inventory tracking, lot/serial capture points,
 * scan-validation patterns, replenishment and integration switches. The constructor sets defaults
 * only for page size, the five regex patterns, AutoApplyCycleCounts and the date range. Every
 * other field starts at its type's default: false, 0, null or the enum's zero value. The Display
 * attributes supply the labels that form and validation helpers show, so editing a label changes
 * screen text, not stored data.
 */
using System.ComponentModel.DataAnnotations;
using TabletDirector.Models.Enums;

namespace TabletDirector.Models.DatabaseModels
{
    public class AppSettings
    {
        public AppSettings()
        {
            // A newly built object gets 15 as its report page size and 2 as its
            // OrderManagementDateRange.
            ReportPageSize = 15;
            // A cart label must be exactly CART plus two digits, case-sensitive: CART07 passes,
            // while CART7, CART100 and cart07 fail.
            CartRegex = @"^CART\d\d$";
            // A lot must be one or more digits and nothing else; an empty string fails because +
            // needs at least one digit.
            LotRegex = @"^\d+$";
            // Item and location values may be any unbroken run of non-whitespace, so AB-12 passes
            // while AB 12 or an empty value fails.
            ItemRegex = @"^\S+$";
            LocationRegex = @"^\S+$";
            // Dates are MM-DD-YY, and each separator may independently be -, space, / or ., so
            // 07/04/21 and 07-04.21 both pass. 13/01/21 fails on the month, but the day is only
            // range-checked to 01-31, so 02/31/21 passes.
            DateRegex = @"^(0[1-9]|1[012])[- /.](0[1-9]|[12][0-9]|3[01])[- /.]\d\d$";
            AutoApplyCycleCounts = false;
            OrderManagementDateRange = 2;
        }

        public int Id { get; set; }

        [Display(Name = "Force Different User to Verify")]
        public bool ForceDifferentVerifyUser { get; set; }

        [Display(Name = "Archive Order On Delete")]
        public bool ArchiveOrderOnDelete { get; set; }

        [Display(Name = "Report Page Size")]
        public int ReportPageSize { get; set; }

        [Display(Name = "System Wide Date Range")]
        public int OrderManagementDateRange { get; set; }

        [Display(Name = "Generate Shipping LPN")]
        public bool CreateShippingLPN { get; set; }

        [Display(Name = "Auto Apply Cycle Counts")]
        public bool AutoApplyCycleCounts { get; set; }

        /// <summary>
        /// Enum settings such as AllocationMethod, PickDisplayMethod and ReplenishmentAlgorithm get
        /// no constructor default, so a new object holds each enum's zero value.
        /// </summary>
        [Display(Name = "Allocation Rule")]
        public AllocationMethod AllocationMethod { get; set; }

        [Display(Name = "Track Inventory")]
        public bool TrackInventory { get; set; }

        [Display(Name = "Report Inventory Quantities")]
        public bool ReportInventoryQuantities { get; set; }

        [Display(Name = "Store Inventory Records")]
        public bool StoreInventoryRecords { get; set; }

        [Display(Name = "Cart RegEx")]
        public string CartRegex { get; set; }

        [Display(Name = "Lot RegEx")]
        public string LotRegex { get; set; }

        [Display(Name = "Item RegEx")]
        public string ItemRegex { get; set; }

        [Display(Name = "Location RegEx")]
        public string LocationRegex { get; set; }

        [Display(Name = "Date RegEx")]
        public string DateRegex { get; set; }

        public string LicenseCode { get; set; }

        [Display(Name = "Auto Set Item Putaway Zone")]
        public bool AutoSetItemPutawayZone { get; set; }

        [Display(Name = "Local Time Zone")]
        public string TimeZone { get; set; }

        [Display(Name = "Auto Set Orders with All Unknowns to Hold Status")]
        public bool AutoSetUnknowsToHold { get; set; }

        [Display(Name = "Drop Unknowns W/O Reallocation")]
        public bool ReAllocateUnknowns { get; set; }

        [Display(Name = "Require Lot/Serial at Pick")]
        public bool RecordLotSerialAtPick { get; set; }

        [Display(Name = "Require Lot/Serial at Pack")]
        public bool RecordLotSerialAtPack { get; set; }

        [Display(Name = "Require Lot/Serial at Receive")]
        public bool RecordLotSerialAtReceive { get; set; }

        [Display(Name = "Enable Ecommerce Settings")]
        public bool Ecommerce { get; set; }

        [Display(Name = "Enable Shipstation")]
        public bool IsShipStation { get; set; }

        [Display(Name = "Configured for Cases ")]
        public bool MultipleUOM { get; set; }

        /// <summary>
        /// AllocationLocationType and UseLocationTypeForAllocation are independent fields, and this
        /// class lets a type be stored while the flag is off.
        /// </summary>
        [Display(Name = "Allocation Location Type")]
        public LocationType AllocationLocationType { get; set; }

        [Display(Name = "Use Location Type for Allocation")]
        public bool UseLocationTypeForAllocation { get; set; }

        /// <summary>
        /// EnableItemRegex is separate from ItemRegex, so the pattern keeps its default ^\S+$
        /// whether or not the flag is set.
        /// </summary>
        [Display(Name = "Use Item RegEx")]
        public bool EnableItemRegex { get; set; }

        [Display(Name = "Amount of Dashboard Panels")]
        public int AmountOfDashboardPannels { get; set; }

        [Display(Name = "Pick Display Order")]
        public PickDisplayMethod PickDisplayMethod { get; set; }

        [Display(Name = "Enable Inline Replenish Task Generation")]
        public bool EnableAutomaticReplenishmentTasks { get; set; }

        [Display(Name = "Replenish Task Algorithm")]
        public ReplenishmentAlgorithm ReplenishmentAlgorithm { get; set; }

        [Display(Name = "PackOne Batching")]
        public bool PackOneSystem { get; set; }
    }
}

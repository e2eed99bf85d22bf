/*
 * Bundles one group's switches for picking, packing, receiving, inventory moves, cycle counts,
 * staging, LPN capture, case-quantity display and enabled features, plus an optional vendor and
 * the group's users. There is no constructor, so a new group starts with every flag false and
 * VendorId null, which leaves each Enable* feature off until it is set. The section comments sort
 * the flags by screen area. The Display names are the labels forms show, and some of them word
 * things differently from the property name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class Group
    {
        public int Id { get; set; }

        /// <summary>
        /// Name is Required, so validation rejects a group without one.
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// VendorId is nullable; when it is null, Vendor is null too and the group has no vendor.
        /// </summary>
        [Display(Name = "Vendor")]
        public int? VendorId { get; set; }
        public virtual Vendor Vendor { get; set; }

        // Picking and Packing Settings
        [Display(Name = "Verify Location")]
        public bool VerifyLocation { get; set; }

        [Display(Name = "Verify Item")]
        public bool VerifyItem { get; set; }

        [Display(Name = "Verify Quantity")]
        public bool VerifyQuantity { get; set; }

        [Display(Name = "Verify Cart Compartment")]
        public bool VerifyCartCompartment { get; set; }

        [Display(Name = "Auto Next Pick")]
        public bool AutoNextPick { get; set; }

        [Display(Name = "Auto Next Replenishment")]
        public bool AutoNextReplenishment { get; set; }

        [Display(Name = "Show Order Notes Button")]
        public bool ShowNotes { get; set; }

        /// <summary>
        /// ForceShowNotes and ShowNotes are separate flags, and this class lets ForceShowNotes be
        /// true while ShowNotes is false.
        /// </summary>
        [Display(Name = "Force Show Order Notes")]
        public bool ForceShowNotes { get; set; }

        [Display(Name = "Swap Description/Notes")]
        public bool SwapDescriptionNotes { get; set; }

        [Display(Name = "Swipe vs. Scan")]
        public bool SwipeVsScan { get; set; }

        [Display(Name = "Allow Overpick")]
        public bool AllowOverPick { get; set; }

        [Display(Name = "Allow Verify All")]
        public bool AllowVerifyAll { get; set; }

        /// <summary>
        /// DoCartPicking, VerifyCartCompartment and BatchPicksBeforePuts are not tied together
        /// here, so any mix of them can be stored.
        /// </summary>
        [Display(Name = "Do Cart Picking")]
        public bool DoCartPicking { get; set; }

        [Display(Name = "Complete On Verify Scans")]
        public bool AutoCompleteOnVerify { get; set; }

        [Display(Name = "Enter Pick Order Number")]
        public bool EnterPickOrder { get; set; }

        [Display(Name = "Batch Picks Before Puts")]
        public bool BatchPicksBeforePuts { get; set; }

        /// <summary>
        /// ForceVerifyItemScan sits apart from VerifyItem, and both can be set at once.
        /// </summary>
        [Display(Name = "Scan Each Item")]
        public bool ForceVerifyItemScan { get; set; }

        [Display(Name = "Force Verify Lot Scan")]
        public bool ForceVerifyLotScan { get; set; }

        // Receiving Settings
        [Display(Name = "Hide Expected Qty")]
        public bool HideExpectedReceiveQuantity { get; set; }

        /// <summary>
        /// SlottingDefaultQuantity appears on forms as Default Quantity to 1, so search by property
        /// name rather than label when tracing it.
        /// </summary>
        [Display(Name = "Default Quantity to 1")]
        public bool SlottingDefaultQuantity { get; set; }

        [Display(Name = "Force Receive Item Scan")]
        public bool ForceReceiveItemScan { get; set; }

        [Display(Name = "Receive To Storage")]
        public bool ReceiveToStorage { get; set; }

        [Display(Name = "Verify Item on Putaway")]
        public bool VerifyPutawayItem { get; set; }

        // Inventory
        [Display(Name = "Allow Inventory Put")]
        public bool AllowSlottingPut { get; set; }

        [Display(Name = "Allow Inventory Pull")]
        public bool AllowSlottingPull { get; set; }

        [Display(Name = "Allow Inventory Move")]
        public bool AllowSlottingMove { get; set; }

        [Display(Name = "Allow Bulk Inventory Move")]
        public bool AllowSlottingBulkMove { get; set; }

        /// <summary>
        /// The label speaks of Areas while the property name says Zone; code refers to it by the
        /// property name.
        /// </summary>
        [Display(Name = "Restrict Inventory Moves Between Areas")]
        public bool RestrictSlottingZoneMove { get; set; }

        // Cycle Counts
        [Display(Name = "Hide Cycle Count Quantity")]
        public bool HideCycleCountQuantity { get; set; }

        /// <summary>
        /// HideCycleCountQuantity and ScanCycleCount are stored apart from EnableCycleCount, so
        /// they keep their values while that feature is off.
        /// </summary>
        [Display(Name = "Scan Each Item Cycle Count")]
        public bool ScanCycleCount { get; set; }

        // Packing Settings
        [Display(Name = "Scan Each Item When Packing")]
        public bool ScanItemPacking { get; set; }

        [Display(Name = "Close on Pack All")]
        public bool CompleteOnPackAll { get; set; }

        [Display(Name = "Allow Close All")]
        public bool PackingCloseAll { get; set; }

        [Display(Name = "Show Remaining Inventory")]
        public bool PickShowInventoryReturn { get; set; }

        [Display(Name = "Allow Pick Location Override")]
        public bool AllowPickLocationOverride { get; set; }

        [Display(Name = "Allow Batch Pick Skip")]
        public bool AllowBatchPickSkip { get; set; }

        [Display(Name = "Require PO Number")]
        public bool RequirePONumber { get; set; }

        // Carts
        [Display(Name = "Allow Pick Staging")]
        public bool AllowStageSinglePick { get; set; }

        /// <summary>
        /// The four staging flags cover single pick, batch pick, packing and pre-packing
        /// separately, and setting one leaves the others unchanged.
        /// </summary>
        [Display(Name = "Allow Batch Pick Staging")]
        public bool AllowStageBatchPick { get; set; }

        [Display(Name = "Allow Packing Staging")]
        public bool AllowStagePacking { get; set; }

        [Display(Name = "Allow Pre-Packing Staging")]
        public bool AllowStagePrePacking { get; set; }

        // LPN
        [Display(Name = "Record LPN")]
        public bool RecordLPNOnVerify { get; set; }

        // Case Quantities
        [Display(Name = "Cycle Count Display Case Qty")]
        public bool CycleCountDisplayCase { get; set; }

        /// <summary>
        /// These case-quantity display flags are per group, unlike AppSettings.MultipleUOM, which
        /// sits on the settings record.
        /// </summary>
        [Display(Name = "Manage Inventory Display Case Qty")]
        public bool ManageInventoryDisplayCase { get; set; }

        [Display(Name = "Replenishment Display Case Qty")]
        public bool ReplenishmentDisplayCase { get; set; }

        [Display(Name = "Allow Convert Order Detail Line to Eaches")]
        public bool AllowConvertToEaches { get; set; }

        [Display(Name = "Show Weight Button")]
        public bool ShowWeightCalcButton { get; set; }

        [Display(Name = "Cart Type Selection")]
        public bool CartTypeSelection { get; set; }

        [Display(Name = "Quantity 1 Put Scan")]
        public bool SingleQtyPut { get; set; }

        // Features
        [Display(Name = "Enable Single Pick")]
        public bool EnableSinglePick { get; set; }

        [Display(Name = "Enable Batch Pick")]
        public bool EnableBatchPick { get; set; }

        [Display(Name = "Enable Cycle Count")]
        public bool EnableCycleCount { get; set; }

        [Display(Name = "Enable Packing")]
        public bool EnablePacking { get; set; }

        [Display(Name = "Enable Receiving")]
        public bool EnableReceiving { get; set; }

        [Display(Name = "Enable Pre Pick")]
        public bool EnablePrePick { get; set; }

        [Display(Name = "Enable Verify")]
        public bool EnableVerify { get; set; }

        [Display(Name = "Enable Manage Inventory")]
        public bool EnableSlotting { get; set; }

        [Display(Name = "Enable Batch Build")]
        public bool EnableBatchBuild { get; set; }

        [Display(Name = "Enable Putaway")]
        public bool EnablePutaway { get; set; }

        [Display(Name = "Enable Replenishment")]
        public bool EnableReplenishment { get; set; }

        /// <summary>
        /// EnableChaosVerify is shown as Enable PackOne, while AppSettings.PackOneSystem is a
        /// separate field, so the two can hold different values.
        /// </summary>
        [Display(Name = "Enable PackOne")]
        public bool EnableChaosVerify { get; set; }

        /// <summary>
        /// Users lists the users belonging to this group.
        /// </summary>
        public virtual ICollection<User> Users { get; set; }
    }
}

/*
 * Settings for one user in a single flat object: identity (id, name, optional vendor id), a long
 * run of independent boolean switches, a list of colour configurations, five pattern strings and
 * an integer version. Every switch is a plain bool, so an object built without setting one reads
 * as false; nothing in this type ties one switch to another or checks a pattern. Because the type
 * mixes service fields with ColorConfig from the database models, whatever serializes it also
 * serializes those records.
 */
using System.Collections.Generic;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.ServiceModels
{
    public class SmUser
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Nullable, so a user with no vendor id carries null here rather than zero.
        /// </summary>
        public int? VendorId { get; set; }
        public bool IsStandAlone { get; set; }
        /// <summary>
        /// The Verify, Force and Require switches below are separate booleans with no dependency
        /// enforced here, so any combination of them can be set at once.
        /// </summary>
        public bool VerifyLocation { get; set; }
        public bool VerifyItem { get; set; }
        public bool VerifyQuantity { get; set; }
        public bool VerifyCartCompartment { get; set; }
        public bool AutoNextPick { get; set; }
        public bool AutoNextRestock { get; set; }
        public bool AllowOverPick { get; set; }
        public bool DoCartPicking { get; set; }
        public bool AllowVerifyAll { get; set; }
        public bool AutoCompleteOnVerify { get; set; }
        public bool EnterPickOrder { get; set; }
        public bool BatchPicksBeforePuts { get; set; }
        public bool ForceVerifyItemScan { get; set; }
        public bool ForceVerifyLotScan { get; set; }
        public bool HideExpectedReceiveQuantity { get; set; }
        public bool SlottingDefaultQuantity { get; set; }
        public bool ForceReceiveItemScan { get; set; }
        public bool ReceiveToStorage { get; set; }
        public bool VerifyPutawayItem { get; set; }
        public bool AllowSlottingPut { get; set; }
        public bool AllowSlottingPull { get; set; }
        public bool AllowSlottingMove { get; set; }
        public bool HideCycleCountQuantity { get; set; }
        public bool CompleteOnPackAll { get; set; }
        public bool PackingCloseAll { get; set; }
        public bool TrackInventoryQuantity { get; set; }
        public bool ReportInventoryQuantity { get; set; }
        public bool AllowPickLocationOverride { get; set; }
        public bool AllowBatchPickSkip { get; set; }
        public bool PickShowInventoryReturn { get; set; }
        public bool RequirePoNumber { get; set; }
        public bool ScanCycleCount { get; set; }
        public bool ShowNotes { get; set; }
        public bool ForceShowNotes { get; set; }
        public bool SwapDescriptionNotes { get; set; }
        public bool SwipeVsScan { get; set; }
        public bool RequireLotSerialPick { get; set; }
        public bool RequireLotSerialPack { get; set; }
        public bool RequireLotSerialReceive { get; set; }
        public bool ScanItemForPacking { get; set; }
        public bool AllowStagingSinglePick { get; set; }
        public bool AllowStagingBatchPick { get; set; }
        public bool AllowStagingPacking { get; set; }
        public bool RecordLPN { get; set; }
        public bool ConvertToEaches { get; set; }
        public bool EnableItemRegex { get; set; }
        public bool AllowStagingPrePacking { get; set; }
        /// <summary>
        /// ColorConfig comes from the database models, so this list exposes that type's members
        /// directly.
        /// </summary>
        public List<ColorConfig> Colors { get; set; }
        public bool ShowWeightCalcButton { get; set; }
        public bool CartTypeSelection { get; set; }
        public bool SingleQtyPut { get; set; }
        /// <summary>
        /// EnableSinglePick through EnableChaos form one block of switches, one per feature named;
        /// each is independent of the others.
        /// </summary>
        public bool EnableSinglePick { get; set; }
        public bool EnableBatchPick { get; set; }
        public bool EnableBatchBuild { get; set; }
        public bool EnableCycleCount { get; set; }
        public bool EnablePacking { get; set; }
        public bool EnableReceiving { get; set; }
        public bool EnablePrePick { get; set; }
        public bool EnableVerify { get; set; }
        public bool EnableSlotting { get; set; }
        public bool EnablePutaway { get; set; }
        public bool EnableRestock { get; set; }
        public bool EnableChaos { get; set; }
        public bool AllowCases { get; set; }
        /// <summary>
        /// Each pattern is stored as a plain string; nothing here checks that it is a valid regular
        /// expression, and null is allowed.
        /// </summary>
        public string CartRegex { get; set; }
        public string LotRegex { get; set; }
        public string ItemRegex { get; set; }
        public string LocationRegex { get; set; }
        public string DateRegex { get; set; }
        /// <summary>
        /// The version is a single integer, not a dotted string, so versions compare numerically.
        /// </summary>
        public int TabletDirectorVersion { get; set; }
    }
}

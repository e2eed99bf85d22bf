/*
 * Lists the events exchanged with the host, each tagged with attributes giving a description, the
 * model type sent to the host and the model type expected back. Most members send a push model and
 * expect a ServiceResponse in return. PullUser, PullItem and PullOrder instead name one get
 * parameter, have no send type, and expect the pulled record back as a TabletUser,
 * ImportItemMaster or ImportOrderHeader. Every member has an explicit number: send triggers use 0
 * to 12 and 103 to 110, and pulls use 100 to 102.
 */
using System.Linq;

using TabletDirector.Models.ModelAttributes;
using TabletDirector.Models.PushApiModels;
using TabletDirector.Models.ImportModels;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Values are not contiguous, since 13 to 99 are unused, so a new member needs its own explicit
    /// number that avoids every existing one.
    /// </summary>
    public enum HostTriggerType
    {
        [TriggerDescription("OrderComplete is sent once an entire order has been picked.")]
        [TriggerModelSendType(typeof(OrderComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		OrderComplete = 0,

        [TriggerDescription("Pick Complete is sent once an order line is picked.  If the line is split by allocation locations, each PickComplete will only include the partial pick at a specific pick location.")]
        [TriggerModelSendType(typeof(PickComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		PickComplete = 1,

        [TriggerDescription("VerifyComplete is sent once an entire order has been completely verified.")]
        [TriggerModelSendType(typeof(VerifyComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		VerifyComplete = 2,

        [TriggerDescription("PutComplete is sent each time a Manage Inventory Put operation has been completed.")]
        [TriggerModelSendType(typeof(PutComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		PutComplete = 3,

        [TriggerDescription("PullComplete is sent each time a Manage Inventory Pull operation has been completed.")]
        [TriggerModelSendType(typeof(PullComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		PullComplete = 4,

        [TriggerDescription("MoveComplete is sent each time a Manage Inventory Move operation has been completed.")]
        [TriggerModelSendType(typeof(MoveComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		MoveComplete = 5,

        /// <summary>
        /// The member is spelled PoRecieve while its send model is PoReceive, so the two can't be
        /// matched by name.
        /// </summary>
        [TriggerDescription("PoReceive is sent each time a PO receipt has been commited.")]
        [TriggerModelSendType(typeof(PoReceive))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		PoRecieve = 6,

        [TriggerDescription("PoPutaway is sent each time a PO receipt has been putaway.")]
        [TriggerModelSendType(typeof(PoPutaway))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
		PoPutaway = 7,

        [TriggerDescription("CycleCountComplete is sent each time a Cycle Count operation is completed.  Pending Cycle Counts are not sent until applied in Tablet Director.")]
        [TriggerModelSendType(typeof(CycleCountComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        CycleCountComplete = 8,

        /// <summary>
        /// The member PackingOrderComplete sends the PackingComplete model, so the member name and
        /// the model name differ here.
        /// </summary>
        [TriggerDescription("PackingComplete is sent when an entire order has been completely packed.")]
        [TriggerModelSendType(typeof(PackingComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        PackingOrderComplete = 9,

        [TriggerDescription("PackingBoxAdded is sent when a packing box is added to the order.")]
        [TriggerModelSendType(typeof(PackingBoxAdded))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        PackingBoxAdded = 10,

        [TriggerDescription("PackingBoxComplete is sent when a packing box is closed.")]
        [TriggerModelSendType(typeof(PackingBoxComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        PackingBoxComplete = 11,

        /// <summary>
        /// The member PrintOrderDetailLabels sends the PrintOrder model, so the member name and the
        /// model name differ.
        /// </summary>
        [TriggerDescription("PrintOrder is sent manually when using the ORDERS > Labels screen.  Only used when using PrePicks and/or Home Locations with Zones.")]
        [TriggerModelSendType(typeof(PrintOrder))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        PrintOrderDetailLabels = 12,

        /// <summary>
        /// A pull trigger carries a TriggerModelGetParameter naming the value handed to the host,
        /// here userId, and it has no send type.
        /// </summary>
        [TriggerDescription("When logging into the ipad, a user can be downloaded from the host if they don't yet exist in Tablet Director.")]
        [TriggerModelGetParameter("userId", "The user id string to get from host")]
        [TriggerModelReceiveType(typeof(TabletUser))]
		PullUser = 100,

        /// <summary>
        /// This pull takes an itemNumber get parameter and expects an ImportItemMaster back, not a
        /// ServiceResponse.
        /// </summary>
        [TriggerDescription("Triggered manually in MAINT > Items screen using the Download Item button.  Or by using a web call to: [TABLET_DIRECTOR]\\ItemMaster\\DownloadItem\\[itemNumber]")]
        [TriggerModelGetParameter("itemNumber", "The item or sku to get from host")]
        [TriggerModelReceiveType(typeof(ImportItemMaster))]
		PullItem = 101,

        /// <summary>
        /// This pull takes an orderNumber get parameter and expects an ImportOrderHeader back, not
        /// a ServiceResponse.
        /// </summary>
        [TriggerDescription("Triggered manually in ORDERS > Orders screen using the Download Order button.  Or by using a web call to: [TABLET_DIRECTOR]\\Order\\DownloadOrder\\[orderNumber].  PullOrder is also trigger from the tablet's Batch Build screen when scanning an order that doesn't yet exist.")]
        [TriggerModelGetParameter("orderNumber", "The order number get from host")]
        [TriggerModelReceiveType(typeof(ImportOrderHeader))]
		PullOrder = 102,

        /// <summary>
        /// Numbering resumes at 103 after the pull block, so send triggers from here on sit above
        /// 100.
        /// </summary>
        [TriggerDescription("AllocationStatus is sent once an order is allocated")]
        [TriggerModelSendType(typeof(AllocationStatus))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        AllocationStatus = 103,

        /// <summary>
        /// The member StagedItem sends the StageItem model, so the two names differ.
        /// </summary>
        [TriggerDescription("AllocationStatus is sent when an order/cart is staged")]
        [TriggerModelSendType(typeof(StageItem))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        StagedItem = 104,

        [TriggerDescription("BatchComplete is sent once an entire batch has been picked.")]
        [TriggerModelSendType(typeof(BatchComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        BatchComplete = 105,

        [TriggerDescription("PoComplete is sent when the PO is closed.")]
        [TriggerModelSendType(typeof(PoComplete))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        PoComplete = 106,

        [TriggerDescription("WeightCalculated is sent when a user has asked for the weight of an order to be calculated.")]
        [TriggerModelSendType(typeof(WeightCalculated))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        WeightCalculated = 107,

        [TriggerDescription("ReprintMessage is sent when a user has marked a print message to be reprinted.")]
        [TriggerModelSendType(typeof(ReprintMessage))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        ReprintMessage = 108,

        [TriggerDescription("OrderLock is sent when the lock status of an order has changed.")]
        [TriggerModelSendType(typeof(OrderLock))]
        [TriggerModelReceiveType(typeof(ServiceResponse))]
        OrderLock = 109,

		/// <summary>
		/// PackOneComplete holds the highest value, 110, which a new member must not reuse.
		/// </summary>
		[TriggerDescription("PackOneComplete is sent when the Order has been verified or unverified from the PackOne process.")]
		[TriggerModelSendType(typeof(PackOneComplete))]
		[TriggerModelReceiveType(typeof(ServiceResponse))]
		PackOneComplete = 110,
    }
}

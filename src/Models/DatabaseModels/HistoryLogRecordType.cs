namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// HistoryLog operations
    /// </summary>
    public enum HistoryLogRecordType
    {
        /// <summary>
        /// Order Status-order(batch) completed
        /// </summary>
        OrderComplete = 0,

        /// <summary>
        /// Digit2-pick completed
        /// </summary>
        PickComplete = 1,

        /// <summary>
        /// Digit2-Pull completed
        /// </summary>
        PullComplete = 2,

        /// <summary>
        /// Digit2-put completed
        /// </summary>
        PutComplete = 3,

        /// <summary>
        /// (NO LONGER SUPPORTED) Cycle count One to submit cycle count result
        /// </summary>
        CycleCountComplete = 4,

        /// <summary>
        /// Packing screen send order
        /// </summary>
        PackingComplete = 5,

        /// <summary>
        /// Receiving complete 
        /// </summary>
        ReceiveComplete = 6,

        /// <summary>
        /// Allocation complete
        /// </summary>
        AllocationComplete = 7,
        /// <summary>
        /// Inventory Move Complete
        /// </summary>
        MoveComplete = 8,

        /// <summary>
        /// Digit2-Verify operation complete
        /// </summary>
        VerifyComplete = 9, // (Used in API)

        /// <summary>
        /// PO Receive complete
        /// </summary>
        PoRecieveComplete = 10,

        /// <summary>
        /// PO Reopen
        /// </summary>
        PoReopen = 11,

        /// <summary>
        /// PO Putaway complete
        /// </summary>
        PoPutawayComplete = 12,

        /// <summary>
        /// Packing Box Added
        /// </summary>
        PackingBoxAdded = 13,

        /// <summary>
        /// rocess Packing box complete
        /// </summary>
        PackingBoxComplete = 14,

        /// <summary>
        /// Staging start
        /// </summary>
        StageItem = 15,

        /// <summary>
        /// NO LONGER SUPPORTED - Prepick reset
        /// </summary>
        ResetPicks = 16,

        /// <summary>
        /// Batch Completed
        /// </summary>
        BatchComplete = 17,

        /// <summary>
        /// PO Complete
        /// </summary>
        PoComplete = 18,

        /// <summary>
        /// ItemMaster created
        /// </summary>
        ItemCreated = 19,

        /// <summary>
        /// ItemMaster updated
        /// </summary>
        ItemUpdated = 20,

        /// <summary>
        /// ItemMaster deleted
        /// </summary>
        ItemDeleted = 21,

        /// <summary>
        /// Order manually created
        /// </summary>
        OrderCreated = 22,

        /// <summary>
        ///  (NO LONGER SUPPORTED) Reset in process
        /// </summary>
        ResetInProcess = 23,

        /// <summary>
        /// (NO LONGER SUPPORTED) Clear active flag
        /// </summary>
        ClearActiveFlag = 24,

        /// <summary>
        /// Remove From Batch (multi-pick)
        /// </summary>
        RemoveFromBatch = 25,

        /// <summary>
        /// Order Hold
        /// </summary>
        OrderHold = 26,

        /// <summary>
        /// Order Release
        /// </summary>
        OrderRelease = 27,

        /// <summary>
        /// Weight Calculated
        /// </summary>
        CalculatedWeight = 28,

        /// <summary>
        /// Manual Inventory Add
        /// </summary>
        InventoryAdd = 29,

        /// <summary>
        /// Manual Packing Order Created
        /// </summary>
        PackingOrderCreated = 30,

        /// <summary>
        ///  PO Created
        /// </summary>
        PoCreated = 31,

        /// <summary>
        /// Manual inventory removed
        /// </summary>
        InventoryRemoved = 32,

        /// <summary>
        /// Manual inventory moved
        /// </summary>
        InventoryMoved = 33,

        /// <summary>
        /// API Inventory Add
        /// </summary>
        ApiInventoryAdd = 34,

        /// <summary>
        /// API Inventory removed
        /// </summary>
        ApiInventoryRemoved = 35,

        /// <summary>
        /// Pack one complete
        /// </summary>
        PackOne = 36
    }
}

namespace TabletDirector.LocalServices
{

    /// <summary>
    /// License Features
    /// </summary>
    public enum LicenseFeature
    {
        /// <summary>
        /// Single Pick APplograhy
        /// </summary>
        AppSinglePick = 0x00000001,
        /// <summary>
        /// Batch Picking appliation
        /// </summary>
        AppBatchPick = 0x00000002,
        /// <summary>
        /// CycleCount Application
        /// </summary>
        AppCycleCount = 0x00000004,
        /// <summary>
        /// Packing Application
        /// </summary>
        AppPacking = 0x00000008,
        /// <summary>
        /// Receiving Application
        /// </summary>
        AppReceiving = 0x00000010,
        /// <summary>
        /// Prepick Application
        /// </summary>
        AppPrePick = 0x00000020,
        /// <summary>
        /// Verify Application
        /// </summary>
        AppVerify = 0x00000040,
        /// <summary>
        /// Manage Inventory (Not used))
        /// </summary>
        AppManageInventory = 0x00000080,
        /// <summary>
        /// Application Inventory
        /// </summary>
        ModuleInventory = 0x00000100,
        /// <summary>
        /// Applogation Putaway
        /// </summary>
        AppPutaway = 0x00000200,
        /// <summary>
        /// Batch Build
        /// </summary>
        AppBatchBuild = 0x00000400,
        /// <summary>
        /// Dashboard configurable
        /// </summary>
        Dashboard = 0x00000800,
        /// <summary>
        /// Cases Allocation/Picking/Receiving
        /// </summary>
        Cases = 0x00001000,
        /// <summary>
        /// PackOne Picking application
        /// </summary>
        PackOne = 0x00002000,
        /// <summary>
        /// Version 3 Flag (some generation issues for version 2 to 3)
        /// </summary>
        Version3 = 0x40000000,
    }
}

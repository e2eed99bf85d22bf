namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Order Detail allocation sorting
    /// </summary>
    public enum AllocationMethod
    {

        /// <summary>
        /// Use the sorting defined by the ERP system
        /// </summary>
        HostDefined = 0,

        /// <summary>
        /// Sorting by the defined home location for the lot number
        /// </summary>
        HomeLocation = 1,

        /// <summary>
        /// Sorting by the best lot for a given order.
        /// </summary>
        Inventory = 2,

        /// <summary>
        /// Skips an item if it is in a location(s) that ends in A, when possible
        /// </summary>
        MinimumGrabs = 3,

        /// <summary>
        /// Sorting by the best lot for a given order restricted by zones
        /// </summary>
        Area = 4,

        /// <summary>
        /// Sorting by the best lot for a given order (Case)
        /// </summary>
        Inventory_Cases = 5,

        /// <summary>
        /// Sorting by the best lot for a given order restricted by zones (Case)
        /// </summary>
        Area_Cases = 6,

        /// <summary>
        /// Sorting by the pick sequence for a given order.
        /// </summary>
        InventoryPickSequence = 8,

        /// <summary>
        /// Sorting by the best lot for a given order restricted by zones and pick sequence
        /// </summary>
        AreaPickSequence = 9,

        /// <summary>
        /// Sorting by the Home location for a given order restricted by zones (full quantities at each location first)
        /// </summary>
        AreaFullPalletHomeLocation = 10
    }
}

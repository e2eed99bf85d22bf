namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Category ownership type
    /// </summary>
    public enum CategoryType
    {
        /// <summary>
        /// The order (OrderHeader is the owner)  Class=String
        /// </summary>
        Order = 1,
        /// <summary>
        /// InventoryItem is the owner  Class=String
        /// </summary>
        Inventory = 3,
        /// <summary>
        /// Cart (AppUser_Batch) is the owner
        /// </summary>
        Cart = 4,
        /// <summary>
        /// Box/Container
        /// </summary>
        Box = 5,
        /// <summary>
        /// ItemMaster is the owner
        /// </summary>
        ItemMaster = 7
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Values are stored numbers; keep existing values fixed when adding entity types.
    /// </summary>
    public enum CustomFieldType
    {
        // =-=-=-=-=-=-=-  Order Entities =-=-=-=-=-=-=-
        /// <summary>
        /// OrderHeader Custom Field
        /// </summary>
        OrderHeader = 0,
        
        // =-=-=-=-=-=-=-  Addtional Entities =-=-=-=-=-=-=-
        /// <summary>
        /// ItemMaster Custom Field
        /// </summary>
        ItemMaster = 2,
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// The current state of the batch.
    /// </summary>
    /// <remarks>This affects how orders are completed.  See the code for T384_CompleteOrder</remarks>
    public enum BatchStatus
    {
        /// <summary>
        /// Batch is open and available.  At least one active pick list is associated (AppUser_Batch)
        /// An open batch often has no pick lists.
        /// </summary>
        Available = 0,
        /// <summary>
        /// Batch is in process.  In this case all orders are removed from every pick list.
        /// This will be a closed batch when the last order is completed.
        /// </summary>
        InProcess = 1,
        /// <summary>
        /// No Operation -- Batch is closed.  No additionan manipulation
        /// </summary>
        Closed = 2,
        /// <summary>
        /// Batch is on hold.   Behaves the same as open batch.
        /// </summary>
        Hold = 3
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Memo state for cycle count work; stored values must stay fixed.
    /// </summary>
    public enum CycleCountStatus
    {
        /// <summary>
        /// No Memo
        /// </summary>
        None = 0,

        /// <summary>
        /// Needs to be cylcle counted
        /// </summary>
        NeedsCount = 1,

        /// <summary>
        /// An inventory adjustment has occurred that needs supervisor approvals
        /// </summary>
        PendingApproval = 2
    }
}

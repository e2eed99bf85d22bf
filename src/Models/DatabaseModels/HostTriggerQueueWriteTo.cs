namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// How the host trigger should write to a queue
    /// </summary>
    public enum HostTriggerQueueWriteTo
    {
        /// <summary>
        /// Do not write to a queue
        /// </summary>
        None = 0,

        /// <summary>
        /// Deprecated - Write to a queue
        /// </summary>
        File = 2
    }
}

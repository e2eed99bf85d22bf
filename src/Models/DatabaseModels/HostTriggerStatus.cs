namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Host Trigger outbound status
    /// </summary>
    public enum HostTriggerStatus
    {
        /// <summary>
        /// Host Trigger is not operating
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// Send Host Trigger to a URL
        /// </summary>
        SendToURL = 1,

        /// <summary>
        /// Use a queue to send to URL
        /// </summary>
        SendToQueue = 2,

        /// <summary>
        /// Same as Disabled.
        /// </summary>
        None = Disabled
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Format of the message to send to the Host trigger
    /// </summary>
    public enum HostTriggerDataFormat
    {
        /// <summary>
        /// Send the request in JSON format
        /// </summary>
        JSON = 0,

        /// <summary>
        /// Send the request in XML format
        /// </summary>
        XML = 1,
        /// <summary>
        /// Send the request in CSV format
        /// </summary>
        CSV = 2

    }
}

namespace TabletDirector.LocalServices
{
    /// <summary>
    /// HostService response object
    /// </summary>
    public class HostServiceResponse
    {
        /// <summary>
        /// Is this call successful
        /// </summary>
        public bool Successful { get; set; }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage { get; set; }

    }
}

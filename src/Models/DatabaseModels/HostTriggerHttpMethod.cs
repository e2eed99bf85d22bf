namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Http Verb that is used to submit a Host Trigger
    /// </summary>
    public enum HostTriggerHttpMethod
    {
        /// <summary>
        /// HTTP Get
        /// </summary>
        GET = 0,

        /// <summary>
        /// HTTP Post
        /// </summary>
        POST = 1,

        /// <summary>
        /// HTTP Put
        /// </summary>
        PUT = 2,

        /// <summary>
        /// HTTP DELETE
        /// </summary>
        DELETE = 3
    }
}

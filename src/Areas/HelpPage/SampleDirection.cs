namespace TabletDirector.Areas.HelpPage
{
    /// <summary>
    /// Indicates whether the sample is used for request or response
    /// </summary>
    public enum SampleDirection
    {
        /// <summary>
        /// Request is zero, so an unset value means request.
        /// </summary>
        Request = 0,
        /// <summary>
        /// Takes the next value, one.
        /// </summary>
        Response
    }
}

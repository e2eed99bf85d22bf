namespace TabletDirector.Helpers
{
    /// <summary>
    /// A yes/no enum
    /// </summary>
    public enum YesNo
    {
        /// <summary>
        /// A positive response
        /// </summary>
        Yes= 0,
        /// <summary>
        /// A negative reponse
        /// </summary>
        No = 1
    }

}

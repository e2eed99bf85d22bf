namespace TabletDirector.Models.ViewModels
{
    /// <summary>Route values of a redirect: the message AlertAttribute shows on the next page.</summary>
    public class InfoMessage
    {
        public InfoMessage(string message)
        {
            alertMsg = message;
        }

        public string alertMsg { get; set; }
    }
}

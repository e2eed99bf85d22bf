namespace TabletDirector.Models.ViewModels
{
    /// <summary>Route values of a redirect to an order detail: its id and the message to show.</summary>
    public class MessageWithDetailId : InfoMessage
    {
        public MessageWithDetailId(string message, int id) : base(message)
        {
            this.id = id;
        }

        public int id { get; set; }
    }
}

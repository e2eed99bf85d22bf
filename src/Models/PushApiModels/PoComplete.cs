namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent when a PO is closed.
    /// </summary>
    public class PoComplete
    {
        public string PoNumber { get; set; }
    }
}

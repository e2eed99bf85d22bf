namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent when an order has been allocated, fully or partially (Status says which).
    /// </summary>
    public class AllocationStatus
    {
        public string Status { get; set; }
        public string OrderNumber { get; set; }
        public string ExternalId { get; set; }
        public string SystemDefinedField { get; set; }
        public string ExternalSystem { get; set; }
    }
}

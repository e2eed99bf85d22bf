namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent when the lock status of an order changes.
    /// </summary>
    public class OrderLock
    {
        public string ReferenceNumber { get; set; }
        public bool LockStatus { get; set; }
    }
}

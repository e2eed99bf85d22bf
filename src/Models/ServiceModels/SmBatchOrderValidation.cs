/*
 * Result of checking one batch order: a nullable order id, its pick zone, a validity flag and a
 * message.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmBatchOrderValidation
    {
        public int? OrderHeaderId { get; set; }
        public string PickZone { get; set; }
        public bool IsValid { get; set; }
        public string StatusMessage { get; set; }
    }
}

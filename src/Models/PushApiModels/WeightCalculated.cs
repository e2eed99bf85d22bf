using System;

namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent when a user asks for the weight of the order on a cart to be calculated.
    /// </summary>
    public class WeightCalculated
    {
        public string OrderNumber { get; set; }
        public string Cart { get; set; }
        public decimal Weight { get; set; }
        public DateTime TimeCalculated { get; set; }
        public string User { get; set; }
        public string Device { get; set; }
    }
}

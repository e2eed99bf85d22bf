using System;
using System.Collections.Generic;

namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent once an entire batch has been picked, with the orders it held.
    /// </summary>
    public class BatchComplete
    {
        public string BatchNumber { get; set; }
        public string Notes { get; set; }
        public string Zone { get; set; }
        public DateTime CreateDateTime { get; set; }
        public DateTime CompletedDateTime { get; set; }
        public List<OrderComplete> Orders { get; set; }
    }
}

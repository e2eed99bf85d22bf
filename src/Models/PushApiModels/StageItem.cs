using System.Collections.Generic;

namespace TabletDirector.Models.PushApiModels
{
    /// <summary>
    /// Sent when a cart or a packed box is staged at a location.
    /// </summary>
    public class StageItem
    {
        public string Device { get; set; }
        public string User { get; set; }
        public string LocationScan { get; set; }
        public string CartLabel { get; set; }
        public string BoxLPN { get; set; }
        public List<string> OrderNumbers { get; set; }
    }
}

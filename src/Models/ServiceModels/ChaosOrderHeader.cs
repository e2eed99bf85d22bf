/*
 * A list of ChaosOrder records with a separately set Total count.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class ChaosOrderHeader
    {
        public List<ChaosOrder> Orders { get; set; }
        public int Total { get; set; }
    }
}

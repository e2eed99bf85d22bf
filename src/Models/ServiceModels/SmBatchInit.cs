/*
 * A batch id with its cart compartments; Compartments is null until assigned.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmBatchInit
    {
        public int BatchId { get; set; }
        public List<SmCartCompartment> Compartments { get; set; }
    }
}

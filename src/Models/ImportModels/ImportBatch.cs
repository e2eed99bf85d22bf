/*
 * Holds a named batch of imported order headers, together with the settings that go with the
 * batch, such as its status, sequence and allocation flag.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ImportModels
{
    public class ImportBatch
    {
        public List<ImportOrderHeader> ImportBatchOrders { get; set; }
        public string BatchName { get; set; }
        public ImportBatchStatus Status { get; set; }
        public int Sequence { get; set; } 
        public bool DoBatchAllocation { get; set; }
        public string CartType { get; set; }
        public string Area { get; set; }
    }
}

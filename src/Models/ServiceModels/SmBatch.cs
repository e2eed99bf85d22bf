/*
 * A batch with its cart type name and lines; the constructor starts BatchLines empty, but
 * UnavailableCarts stays null until assigned.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmBatch
    {
        public SmBatch()
        {
            BatchLines = new List<SmBatchLine>();
        }

        public int BatchId { get; set; }
        public string Name { get; set; }
        public string CartTypeName { get; set; }
        public List<SmBatchLine> BatchLines { get; set; }
        public List<string> UnavailableCarts { get; set; }
    }
}

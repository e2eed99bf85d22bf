/*
 * Summary of one receiving header: its id, Po and Bol numbers, vendor, line count, totals of
 * back-ordered, expected and received quantities, the device holding its lock, and a sort index.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmPoHeader
    {
        public int PoHeaderId { get; set; }
        public string PoNumber { get; set; }
        public string BolNumber { get; set; }
        public string VendorName { get; set; }
        public int LineCount { get; set; }
        public int TotalBackOrderedQuantity { get; set; }
        public int TotalExpectedQuantity { get; set; }
        public int TotalReceivedQuantity { get; set; }
        public string LockedByDevice { get; set; }
        public int SortIndex { get; set; }
    }
}

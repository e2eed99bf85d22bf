/*
 * A shipping box: id, box number, label, numeric status, total weight and cube, and the items
 * packed in it.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmShippingBox
    {
        public int ShippingBoxId { get; set; }
        public int BoxNumber { get; set; }
        public string Label { get; set; }
        public int Status { get; set; }
        public decimal TotalWeight { get; set; }
        public decimal TotalCube { get; set; }
        public IEnumerable<SmShippingBoxItem> ShippingBoxItems { get; set; }
    }
}

/*
 * Packing details for one order on a cart: cart label, order id, number and notes, compartment,
 * total cube and weight, box type, the other carts holding the order, flags for LPN prompt, shorts
 * and batch, ship method, country and staging location.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmPackCart
    {
        public string CartLabel { get; set; }
        public int OrderHeaderId { get; set; }
        public string OrderNumber { get; set; }
        public string OrderNotes { get; set; }
        public string CompartmentName { get; set; }
        public decimal TotalCube { get; set; }
        public decimal TotalWeight { get; set; }
        public string BoxType { get; set; }
        public List<string> AdditionalCarts { get; set; }
        public bool PromptForLPN { get; set; }
        public bool HasShorts { get; set; }
        public string ShipMethod { get; set; }
        public string Country { get; set; }
        public bool IsBatch { get; set; }
        public string StagingLocation { get; set; }
    }
}

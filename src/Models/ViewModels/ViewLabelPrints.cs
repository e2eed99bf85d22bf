/*
 * Label printing page data: pre-pick locations, orders without pre-pick, and a SelectList of
 * printers for a drop-down.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using TabletDirector.Models.DatabaseModels;

namespace TabletDirector.Models.ViewModels
{
    public class ViewLabelPrints
    {
        public List<Location> PrePickLocations { get; set; }
        public List<OrderHeader> NonPrePickOrders { get; set; }
        public SelectList PrinterSelectList { get; set; }
    }
}

/*
 * Holds a list of SmPick records as one object.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.ServiceModels
{
    public class SmPickHeader
    {
        public List<SmPick> Picks { get; set; }
    }
}

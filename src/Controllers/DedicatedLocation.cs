/*
 * Holds a location string paired with an integer item id, without any validation.
 */
namespace TabletDirector.Controllers
{
    public class DedicatedLocation
    {
        public string Location { get; set; }
        public int ItemId { get; set; }
    }
}

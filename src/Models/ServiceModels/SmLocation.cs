/*
 * Identifies a location by id, internal name, display name and numeric type.
 */
namespace TabletDirector.Models.ServiceModels
{
    public class SmLocation
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string LocationDisplay { get; set; }
        public int LocationType { get; set; }
    }
}

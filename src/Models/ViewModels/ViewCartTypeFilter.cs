/*
 * A cart type id with the text to display for it.
 */
namespace TabletDirector.Models.ViewModels
{
    public class ViewCartTypeFilter
    {
        public int CartTypeId { get; set; }
        public string Display { get; set; }
    }
}

/*
 * Plain property bag for showing one attribute category: its id, name, type and required settings.
 */
namespace TabletDirector.Controllers
{
	public class AttributeCategoryDisplay
	{
		public int Id { get; set; }
		public string Category { get; set; }
		public string Type { get; set; }
		public bool Required { get; set; }
		public string RequiredCategory { get; set; }
	}
}

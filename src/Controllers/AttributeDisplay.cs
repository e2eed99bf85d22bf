/*
 * Plain property bag for showing one attribute: its id, category, type, value and required
 * settings.
 */
namespace TabletDirector.Controllers
{
	public class AttributeDisplay
	{
		public int Id { get; set; }
		public string Category { get; set; }
		public string Type { get; set; }
		public string Value { get; set; }
		public bool Required { get; set; }
		public string RequiredCategory { get; set; }
	}
}

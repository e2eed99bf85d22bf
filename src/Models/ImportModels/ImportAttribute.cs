/*
 * A name/value pair for import, with each property tagged with a literal example value.
 */
using TabletDirector.Models.DatabaseModels;
using TabletDirector.Models.ModelAttributes;

namespace TabletDirector.Models.ImportModels
{
    public class ImportAttribute
    {
        [SampleData("User Defined Value")]
        public string Name { get; set; }
        [SampleData("My Value")]
        public string Value { get; set; }
    }
}

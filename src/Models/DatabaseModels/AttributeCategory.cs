namespace TabletDirector.Models.DatabaseModels
{
    public class AttributeCategory
    {
        public int Id { get; set; }

        public string Category { get; set; }

        public CategoryType CategoryType { get; set; }
    }
}

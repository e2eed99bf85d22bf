
namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A named tag category; SystemField marks categories that must not be deleted.
    /// </summary>
    public class TagCategory
    {
        public int Id { get; set; }

        public string Category { get; set; }

        //Type of tag category we are dealing with
        public CategoryType CategoryType { get; set; }

        //Designates if this is a system category (cant be deleted)
        public bool SystemField { get; set; }
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    public class ItemMetadata
    {
        public int Id { get; set; }

        public int ItemMasterId { get; set; }

        public int? ItemAliasId { get; set; }

        public string Description { get; set; }
    }
}

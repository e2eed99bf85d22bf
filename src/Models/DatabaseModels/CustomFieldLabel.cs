namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Display name of custom field number Field on the entity named by FieldType.
    /// </summary>
    public class CustomFieldLabel
    {
        public int Id { get; set; }

        public CustomFieldType FieldType { get; set; }

        public int Field { get; set; }

        public string DisplayName { get; set; }
    }
}

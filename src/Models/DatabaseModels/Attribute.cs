namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A value of an attribute category attached to the record with id ObjId.
    /// </summary>
    public class Attribute
    {
        public int Id { get; set; }

        public int ObjId { get; set; }

        public virtual AttributeCategory Category { get; set; }

        public string Value { get; set; }
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// Holds only its key; a tag row carries no other data here.
    /// </summary>
    public class OrderDetailTag
    {
        public int Id { get; set; }
    }
}

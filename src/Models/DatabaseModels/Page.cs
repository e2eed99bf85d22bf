namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A secured page: one controller action that roles are granted a level on.
    /// </summary>
    public class Page
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public string Controller { get; set; }

        public string Action { get; set; }
    }
}

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A site in the master database: the host name it answers to, the key its host systems send,
    /// and the connection string of its own database. A standalone site uses the application's
    /// "DataContext" connection instead.
    /// </summary>
    public class Site
    {
        public int Id { get; set; }

        public string SiteName { get; set; }

        public string HostName { get; set; }

        public string ApiKey { get; set; }

        public string ConnectionString { get; set; }

        public bool IsStandalone { get; set; }
    }
}

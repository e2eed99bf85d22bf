namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A printer; HostName is the name the print queue knows it by.
    /// </summary>
    public class Printer
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string HostName { get; set; }

        public PrinterType PrinterType { get; set; }
    }
}

/*
 * Describes one host trigger for display: its name and description, the URL parameter it takes and
 * its meaning, and the send and receive type names, each with sample text in JSON, XML and CSV.
 */
namespace TabletDirector.Models.ViewModels
{
    public class ViewHostTriggerDetail
    {
        public string TriggerName { get; set; }
        public string Description { get; set; }
        public string UrlParameterName { get; set; }
        public string UrlParameterDescription { get; set; }
        public string SendTypeName { get; set; }
        public string SendTypeJsonSample { get; set; }
        public string SendTypeXmlSample { get; set; }
        public string SendTypeCsvSample { get; set; }
        public string ReceiveTypeName { get; set; }
        public string ReceiveTypeJsonSample { get; set; }
        public string ReceiveTypeXmlSample { get; set; }
        public string ReceiveTypeCsvSample { get; set; }
    }
}

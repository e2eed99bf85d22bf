/*
 * Configures a host trigger: its status and type, and where and how its data goes by queue target,
 * URL, HTTP method and data format.
 */
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class HostTrigger
    {
        public int Id { get; set; }

        [Display(Name = "Status")]
        public HostTriggerStatus TriggerStatus { get; set; }

        [Display(Name = "Type")]
        public HostTriggerType TriggerType { get; set; }

        [Display(Name = "Queue Write To")]
        public HostTriggerQueueWriteTo QueueWriteTo { get; set; }

        /// <summary>
        /// URL carries no validation attribute, so any string or null is accepted.
        /// </summary>
        public string URL { get; set; }

        [Display(Name = "HTTP Method")]
        public HostTriggerHttpMethod HttpMethod { get; set; }

        [Display(Name = "Data Format")]
        public HostTriggerDataFormat DataFormat { get; set; }
    }
}

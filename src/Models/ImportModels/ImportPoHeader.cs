/*
 * An imported purchase order header with its lines; the constructor starts PoDetails as an empty
 * list, so a newly built instance has a list to add lines to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.ImportModels
{
    public class ImportPoHeader
    {
        public ImportPoHeader()
        {
            PoDetails = new List<ImportPoDetail>();
        }

        [Required]
        public string PoNumber { get; set; }
        public string BolNumber { get; set; }
        public string ExternalId { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public string VendorName { get; set; }
        public List<ImportPoDetail> PoDetails { get; set; }
    }
}

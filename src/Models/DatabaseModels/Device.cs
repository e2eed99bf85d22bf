/*
 * Registers a device by name, key, IP and MAC address, with an optional shipping location and
 * print station, plus the last user name and app version stored for it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class Device
    {
        public int Id { get; set; }

        [Required]
        public string Name { get; set; }

        [Display(Name = "Device Key")]
        public string DeviceKey { get; set; }

        [Display(Name = "IP Address")]
        public string IpAddress { get; set; }

        /// <summary>
        /// LocationId and PrintStationId are nullable, so a device may have neither.
        /// </summary>
        [Display(Name = "Shipping Location")]
        public int? LocationId { get; set; }
        public virtual Location Location { get; set; }

        public int? PrintStationId { get; set; }
        public virtual PrintStation PrintStation { get; set; }

        public string LastUserName { get; set; }

        public string MacAddress { get; set; }

        /// <summary>
        /// The version is kept as three ints, so 2.10.0 and 2.9.5 compare correctly field by field,
        /// where a string compare would rank 2.10.0 below 2.9.5.
        /// </summary>
        public int AppVersionMajor { get; set; }

        public int AppVersionMinor { get; set; }

        public int AppVersionBuild { get; set; }

        public virtual ICollection<OrderDetail> OrderDetails { get; set; }
    }
}

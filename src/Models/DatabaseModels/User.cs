/*
 * Stores a tablet user's name, passkey and optional group and area, plus collections of the order
 * details the user verified and of the inventory rows and picks linked to the user. GroupId and
 * AreaId are nullable, so a user need not belong to either.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// A tablet user; the group carries the user's settings.
    /// </summary>
    public class User
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "User Name")]
        public string UserName { get; set; }

        public string Passkey { get; set; }

        [Display(Name = "Group")]
        public int? GroupId { get; set; }
        public virtual Group Group { get; set; }

        [Display(Name = "Area")]
        public int? AreaId { get; set; }
        public virtual Area Area { get; set; }

        public virtual ICollection<OrderDetail> VerifiedOrderDetails { get; set; }

        public virtual ICollection<Inventory> Inventories { get; set; }

        public virtual ICollection<OrderDetailPick> OrderDetailPicks { get; set; }
    }
}

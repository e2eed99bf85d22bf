/*
 * Maps an alias value to the item masters it stands for.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels
{
    public class ItemAlias
    {
        /// <summary>
        /// The constructor creates an empty list, so items can be added to ItemMasters straight
        /// away without a null check.
        /// </summary>
        public ItemAlias()
        {
            ItemMasters = new List<ItemMaster>();
        }

        public int Id { get; set; }

        [Required]
        public string Value { get; set; }

        public virtual List<ItemMaster> ItemMasters { get; set; }
    }
}

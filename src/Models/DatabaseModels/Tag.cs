/*
 * Data class pairing a string Value with an ObjId and an optional TagCategory.
 */
using System.ComponentModel.DataAnnotations;

namespace TabletDirector.Models.DatabaseModels {
    public class Tag {
        public int Id { get; set; }
        public int ObjId { get; set; }
        /// <summary>
        /// Nullable, so a tag need not belong to any category.
        /// </summary>
        public int? TagCategoryId { get; set; }
        public virtual TagCategory Category { get; set; } 
        public string Value { get; set; }
    }
}

/*
 * A named role; RolePages hold its security level on each page.
 */
using System.Collections.Generic;

namespace TabletDirector.Models.DatabaseModels
{
    public class Role
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public virtual ICollection<RolePage> RolePages { get; set; }
    }
}

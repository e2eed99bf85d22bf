namespace TabletDirector.Models.DatabaseModels
{
    /// <summary>
    /// The security level a role has on a page; keyed by role and page.
    /// </summary>
    public class RolePage
    {
        public int RoleId { get; set; }

        public int PageId { get; set; }
        public virtual Page Page { get; set; }

        public SecurityLevel SecurityLevel { get; set; }
    }
}

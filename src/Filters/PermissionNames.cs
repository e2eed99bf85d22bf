/*
 * Upper-case permission names for RolePermission, which upper-cases the permission or route action
 * name before comparing, so EDIT matches an Edit action.
 */
namespace TabletDirector.Filters
{
    /// <summary>
    /// Page actions for RolePermission.
    /// </summary>
    public static class PermissionNames
    {
        public const string INDEX = "INDEX";
        public const string CREATE = "CREATE";
        public const string EDIT = "EDIT";
        public const string DELETE = "DELETE";
        public const string CATEGORIES = "CATEGORIES";
        public const string CREATECATEGORY = "CREATECATEGORY";
        public const string EDITCATEGORY = "EDITCATEGORY";
        public const string DELETECATEGORY = "DELETECATEGORY";
    }
}

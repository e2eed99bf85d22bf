namespace TabletDirector.Filters
{
    /// <summary>
    /// Page (controller) names for RolePermission.
    /// </summary>
    public static class TableNames
    {
        public const string ATTRIBUTE = "ATTRIBUTE";
    }
}

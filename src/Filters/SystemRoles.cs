namespace TabletDirector.Filters
{
    /// <summary>
    /// Page (controller) names for RolePermission, by area.
    /// </summary>
    public static class SystemRoles
    {
        public static class Store
        {
            public const string LabelPrint = "LABEL";
        }
    }
}

namespace TabletDirector.Filters
{
    /// <summary>
    /// Pages named by their controller for RolePermission.
    /// </summary>
    public enum SecurityModule
    {
        HostTrigger
    }
}

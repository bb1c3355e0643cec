namespace Ellavan.Common.MicrosoftGraph.Permissions
{
    /// <summary>
    /// Role is an application permission and Scope is a delegated one.
    /// </summary>
    public enum PermissionType
    {
        Role,
        Scope
    }
}

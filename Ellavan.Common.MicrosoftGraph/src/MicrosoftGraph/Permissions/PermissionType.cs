namespace Ellavan.Common.MicrosoftGraph.Permissions
{
    /// <summary>
    /// Role is an application permission and Scope is a delegated one.
    /// </summary>
    public enum PermissionType
    {
        Role,
        Scope,
        // The names Ellavan.Common.MsGraphConnectionHelper (050) reads: an application permission
        // is a role, a delegated one a scope.
        Application = Role,
        Delegation = Scope,
        // The name 120 (Ellavan.O365.Spa.Core) reads for a delegated permission.
        Delegated = Scope
    }
}

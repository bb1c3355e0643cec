namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// Explicit values 0 to 5, so renumbering changes what stored numbers mean.
    /// </summary>
    public enum ConfRepSecurityNameType
    {
        User = 0,
        Group = 1,
        ComputerAccount = 2,
        WellKnownSID = 3,
        ForeignSecurityPrincipal = 4,
        Other = 5
    }
}

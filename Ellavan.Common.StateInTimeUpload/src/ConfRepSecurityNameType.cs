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
        Other = 5,

        /// <summary>
        /// The product codes that 011's SecurityNameTypeParser reads from an admin audit activity
        /// type; no other enum in the tree holds them, so they are new values after Other.
        /// </summary>
        DS = 6,
        ES = 7,
        FS = 8,
        SQL = 9,
        VMWare = 10
    }
}

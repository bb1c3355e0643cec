namespace Ellavan.O365.AzureAd.ManagementApi
{
    /// <summary>
    /// The values match the user type codes in audit records and must not be renumbered.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Regular
        /// </summary>
        Regular = 0,

        /// <summary>
        /// Reserved
        /// </summary>
        Reserved = 1,
        /// <summary>
        /// Cmdlet Administrator center
        /// </summary>
        Admin = 2,
        /// <summary>
        /// External admin which called cmdlet that affected data in Exchange dat
        /// </summary>
        DcAdmin = 3,
        /// <summary>
        /// NetSystemSo. Cmdlets that were performed by system process
        /// </summary>
        System = 4,
        /// <summary>
        /// App token
        /// </summary>
        Application = 5, 
        
        /// <summary>
        /// A service principal identity.
        /// </summary>
        ServicePrincipal = 6
    }
}

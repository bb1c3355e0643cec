using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its callers. Only the account test is here so far (UsedLicenseCounts); the
    /// change-building members that the snapshot comparison and property-name processors call are
    /// still missing (see README, part 011).
    /// </summary>
    public partial class ADChangeBuilder
    {
        /// <summary>
        /// True for an enabled user account: the object's userAccountControl marks a normal account
        /// and not a disabled one. An object without a readable userAccountControl is not one.
        /// </summary>
        public static bool IsUserAccountEnabled(ADObject adObject)
        {
            var property = adObject.m_arrProps == null ? null : adObject.m_arrProps[ADProp.UserAccountControl] as ADProp;
            int userAccountControl;
            if (property == null || !int.TryParse(property.m_value, out userAccountControl))
                return false;
            return nwUserAccountControl.IsUserAccount(userAccountControl) && !nwUserAccountControl.IsAccountDisabled(userAccountControl);
        }
    }
}

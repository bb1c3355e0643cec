/*
 * Contract building a password-expiring property from GUID, pwdLastSet and userAccountControl
 * strings.
 */
namespace Ellavan.ADA.Common.DBReporting
{
    public interface IPwdExpiringPropertyCreator
    {
        IPropertyValue CreatePwdExpiring(string objectGuid, string pwdLastSet, string userAccountControl);
    }
}

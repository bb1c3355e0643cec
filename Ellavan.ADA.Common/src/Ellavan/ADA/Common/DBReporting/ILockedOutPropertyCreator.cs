/*
 * Contract that builds a locked-out property value from a GUID and lockout time.
 */
namespace Ellavan.ADA.Common.DBReporting
{
    public interface ILockedOutPropertyCreator
    {
        IPropertyValue CreateAccountLockedOut(string objectGuid, long lockoutTime);
    }
}

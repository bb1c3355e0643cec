/*
 * Builds the is_account_locked_out property value for an object by storing the lockout time as its
 * decimal string; the static method lets other creators emit the same property.
 */
namespace Ellavan.ADA.Common.DBReporting
{
	public class LockedOutPropertyCreator : ILockedOutPropertyCreator
	{
		public static string PropertyName = "is_account_locked_out";

		public IPropertyValue CreateAccountLockedOut(string objectGuid, long lockoutTime)
		{
			return GetAccountLockedOut(objectGuid, lockoutTime);
		}

		public static IPropertyValue GetAccountLockedOut(string objectGuid, long lockoutTime)
		{
			return new PropertyValue(objectGuid, PropertyName, lockoutTime.ToString());
		}
	}
}

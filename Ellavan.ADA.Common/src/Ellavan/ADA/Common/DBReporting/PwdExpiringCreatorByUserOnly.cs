/*
 * Produces pwd_expiring_time by passing the parsed pwdLastSet value through unchanged, while the
 * shared helper handles parsing and the zero and never-expires cases.
 */
namespace Ellavan.ADA.Common.DBReporting
{
	public class PwdExpiringCreatorByUserOnly : IPwdExpiringPropertyCreator
	{
		private readonly PwdExpiringCreatorHelper _mainCreator;

		public PwdExpiringCreatorByUserOnly()
		{
			this._mainCreator = new PwdExpiringCreatorHelper(ProcessPwdLastSet);
		}

		public IPropertyValue CreatePwdExpiring(string objectGuid, string pwdLastSet, string userAccountControl)
		{
			return this._mainCreator.CreatePwdExpiring(objectGuid, pwdLastSet, userAccountControl);
		}

		private static IPropertyValue ProcessPwdLastSet(string objectGuid, long pwdLastSetValue)
		{
			// No age is added, so a pwdLastSet of 1000 is stored as "1000".
			return PwdExpiringCreatorHelper.GetPwdExpiringTime(objectGuid, pwdLastSetValue.ToString());
		}
	}
}

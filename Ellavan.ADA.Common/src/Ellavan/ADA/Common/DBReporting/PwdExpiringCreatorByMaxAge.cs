/*
 * Computes pwd_expiring_time as pwdLastSet plus a fixed maximum password age.
 * PwdExpiringCreatorHelper does the parsing and handles the zero and never-expires cases before
 * this callback runs.
 */
namespace Ellavan.ADA.Common.DBReporting
{
	public class PwdExpiringCreatorByMaxAge : IPwdExpiringPropertyCreator
	{
		private readonly PwdExpiringCreatorHelper _mainCreator;
		private readonly long _maxPwdAgeTicks = 0;

		public PwdExpiringCreatorByMaxAge(long maxPwdAgeTicks)
		{
			this._maxPwdAgeTicks = maxPwdAgeTicks;
			// Negative ages are made positive; long.MinValue is left as it is because negating it
			// overflows.
			if (this._maxPwdAgeTicks != long.MinValue)
			{
				if (this._maxPwdAgeTicks < 0)
				{
					this._maxPwdAgeTicks *= -1;
				}
			}

			this._mainCreator = new PwdExpiringCreatorHelper(ProcessPwdLastSet);
		}

		public IPropertyValue CreatePwdExpiring(string objectGuid, string pwdLastSet, string userAccountControl)
		{
			return this._mainCreator.CreatePwdExpiring(objectGuid, pwdLastSet, userAccountControl);
		}

		private IPropertyValue ProcessPwdLastSet(string objectGuid, long pwdLastSetValue)
		{
			long time;
			// long.MinValue yields 0; otherwise pwdLastSet 1000 with an age of 500 gives "1500".
			if (this._maxPwdAgeTicks != long.MinValue)
			{
				time = pwdLastSetValue + this._maxPwdAgeTicks;
			}
			else
			{
				time = 0;
			}

			return PwdExpiringCreatorHelper.GetPwdExpiringTime(objectGuid, time.ToString());
		}
	}
}

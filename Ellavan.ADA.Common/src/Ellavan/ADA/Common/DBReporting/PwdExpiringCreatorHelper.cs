/*
 * Parses the pwdLastSet and userAccountControl strings and decides the pwd_expiring_time value.
 * The normal case is delegated to a callback supplied by the concrete creator, and the static
 * helpers let those callbacks build the property in the same way.
 */
using System;

namespace Ellavan.ADA.Common.DBReporting
{
	public class PwdExpiringCreatorHelper : IPwdExpiringPropertyCreator
	{
		/// <summary>
		/// Bit of userAccountControl tested to decide whether the password expires.
		/// </summary>
		private const int DontExpirePassword = 0x10000;

		private readonly Func<string, long, IPropertyValue> _processPwdLastSet;
		public PwdExpiringCreatorHelper(Func<string, long, IPropertyValue> processPwdLastSet)
		{
			this._processPwdLastSet = processPwdLastSet;
			return;
		}

		public IPropertyValue CreatePwdExpiring(string objectGuid, string pwdLastSet, string userAccountControl)
		{
			bool parsedPwdLastSet = false;
			bool parsedUserAccountControl = false;
			long pwdLastSetValue = 0;
			int userAccountControlValue = 0;
			if (!String.IsNullOrEmpty(pwdLastSet))
			{
				parsedPwdLastSet = Int64.TryParse(pwdLastSet, out pwdLastSetValue);
			}

			if (!String.IsNullOrEmpty(userAccountControl))
			{
				parsedUserAccountControl = Int32.TryParse(userAccountControl, out userAccountControlValue);
			}

			// An empty or unparseable pwdLastSet returns null, whatever userAccountControl holds.
			if (parsedPwdLastSet)
			{
				// A pwdLastSet of 0 gives "1" when userAccountControl parsed with the bit clear,
				// and "0" when the bit is set or userAccountControl did not parse.
				if (pwdLastSetValue == 0)
				{
					if (parsedUserAccountControl)
					{
						if (!((userAccountControlValue & DontExpirePassword) == DontExpirePassword))
						{
							return GetOnePwdExpiringTime(objectGuid);
						}

						return GetZeroPwdExpiringTime(objectGuid);
					}

					return GetZeroPwdExpiringTime(objectGuid);
				}

				// A set bit forces "0": flags 0x10200 contain 0x10000 and give "0". Otherwise,
				// including when userAccountControl did not parse, the callback computes the
				// value.
				if (parsedUserAccountControl)
				{
					if ((userAccountControlValue & DontExpirePassword) == DontExpirePassword)
					{
						return GetZeroPwdExpiringTime(objectGuid);
					}

					return this._processPwdLastSet(objectGuid, pwdLastSetValue);
				}

				return this._processPwdLastSet(objectGuid, pwdLastSetValue);
			}

			return null;
		}

		public static IPropertyValue GetZeroPwdExpiringTime(string objectGuid)
		{
			return PwdExpiringCreatorHelper.GetPwdExpiringTime(objectGuid, "0");
		}

		public static IPropertyValue GetOnePwdExpiringTime(string objectGuid)
		{
			return PwdExpiringCreatorHelper.GetPwdExpiringTime(objectGuid, "1");
		}

		public static IPropertyValue GetPwdExpiringTime(string objectGuid, string value)
		{
			return new PropertyValue(objectGuid, "pwd_expiring_time", value);
		}
	}
}

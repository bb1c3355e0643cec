/*
 * Checks the event's login name against the Domain and Account settings, returning false for a
 * null event or an empty login.
 */
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.EventsLibrary.Event.Filters
{
	public class OmitAccountFilter : IEventFilter
	{
		public string Domain { get; set; }
		public string Account { get; set; }

		public bool FilterEvent(SqlEvent sqlEvent)
		{
			if (sqlEvent == null)
				return false;

			if (string.IsNullOrEmpty(sqlEvent.LoginName))
				return false;

			// For "CORP\bob" with Domain "CORP", the part "CORP" is checked against Domain and
			// "bob" against Account, and either match gives true.
			var userData = sqlEvent.LoginName.Split('\\');
			if (userData.Length > 1)
			{
				if (!string.IsNullOrEmpty(Domain))
					return OmitsHelper.FilterNotNullOmitValue(userData[0], Domain) || OmitsHelper.FilterNotNullOmitValue(userData[1], Account);
			}

			// Reached when the login has no backslash or Domain is empty: a non-empty Domain then
			// gives true, otherwise the whole login is checked against Account.
			return !string.IsNullOrEmpty(Domain) || OmitsHelper.FilterNotNullOmitValue(sqlEvent.LoginName, Account);
		}
	}
}

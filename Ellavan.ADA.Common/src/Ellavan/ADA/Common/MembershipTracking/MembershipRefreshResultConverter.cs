/*
 * Turns the errors of a membership refresh into failed ServiceRecords tagged with the domain name
 * passed to the constructor.
 */
using MembershipTracker.ErrorCollector;
using MembershipTracker.Interfaces.Core;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services.EllavanLogging;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.MembershipTracking
{
	public class MembershipRefreshResultConverter
	{
		private string _domainName = string.Empty;

		public MembershipRefreshResultConverter(string domainName)
		{
			_domainName = domainName;
		}

		public List<ServiceRecord> FormatErrors(IRefreshResult refreshResult)
		{
			// A missing result or error list yields an empty list rather than null.
			if (refreshResult == null || refreshResult.Errors == null)
			{
				return new List<ServiceRecord>();
			}

			var result = new List<ServiceRecord>();
			foreach (var refError in refreshResult.Errors)
			{
				if (!NotificationNeededFor(refError.Group))
				{
					continue;
				}
				// Each message goes through RemoveDoubles for carriage returns and line feeds
				// before being put into the refresh-error text.
				result.Add(new ServiceRecord(string.Format(Properties.Resources.STR_ERROR_MEMBERSHIP_REFRESH, refError.Exception.Message.RemoveDoubles("\r").RemoveDoubles("\n")), _domainName, Status.Fail, ChangeProviderType.Common.ToString()));
			}
			return result;
		}

		/// <summary>
		/// Only the listed error groups are reported; an error in any other group is dropped
		/// without a record.
		/// </summary>
		private bool NotificationNeededFor(RefreshInfoGroup errorGroup)
		{
			return
				errorGroup == RefreshInfoGroup.All ||
				errorGroup == RefreshInfoGroup.Domain ||
				errorGroup == RefreshInfoGroup.DomainController ||
				errorGroup == RefreshInfoGroup.Forest ||
				errorGroup == RefreshInfoGroup.GlobalCatalog ||
				errorGroup == RefreshInfoGroup.Undefined ||
				errorGroup == RefreshInfoGroup.Database;
		}
	}
}

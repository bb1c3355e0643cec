/*
 * Refreshes group membership data for a batch of changes and logs the records this produces.
 * Process gets a membership tracker from MembershipManagerFactory, logs every record returned by
 * RefreshMembership, then calls FillChangesMembership on the same changes before the tracker is
 * disposed by the using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Properties;
using Ellavan.ADA.Common.Utils;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System.Linq;

namespace Ellavan.ADA.Workflow.Common
{
	public class MembershipHandler : IChangeHandler
	{
		private string _domainName;
		private readonly AccountInfo _accountInfo;
		private bool _membershipDataCollectionEnabled;
		private IDatabase _database;
		private ILogger _logger;

		public MembershipHandler(
			string domainName,
			AccountInfo accountInfo,
			bool membershipDataCollectionEnabled,
			IDatabase database,
			ILogger logger)
		{
			_domainName = domainName;
			_accountInfo = accountInfo;
			_membershipDataCollectionEnabled = membershipDataCollectionEnabled;
			_database = database;
			_logger = logger;
		}

		public void Process(IEnumerable<IChange> changes)
		{
			// A null or empty batch returns at once, before any tracker is created or any trace is
			// written.
			if (changes == null || !changes.Any())
			{
				return;
			}

			Trace.TraceInformation("MEMBERSHIP_HANDLER_START");
			try
			{
				using (var membershipManager = MembershipManagerFactory.GetWhoMembershipTracker(
					_domainName,
					_membershipDataCollectionEnabled,
					_database,
					_accountInfo))
				{
					foreach (var record in membershipManager.RefreshMembership(changes, _domainName))
					{
						_logger.LogRecord(record);
					}

					membershipManager.FillChangesMembership(changes);
				}
			}
			catch (Exception ex)
			{
				// Any failure becomes a Failed ServiceRecord for the domain and is not rethrown,
				// so the caller carries on; the exception message is passed through
				// StringHelper.RemoveDoubles first with Environment.NewLine and then with a space.
				var handlingMessage = string.Format(Ellavan.ADA.Common.Properties.Resources.STR_ERROR_MEMBERSHIP_REFRESH, StringHelper.RemoveDoubles(StringHelper.RemoveDoubles(ex.Message, Environment.NewLine), " "));
				_logger.LogRecord(new ServiceRecord(handlingMessage, _domainName, Status.Failed, ChangeProviderType.AD.ToString()));
				Trace.TraceError("MEMBERSHIP_HANDLER_ERROR", ex.ToString());
			}

			Trace.TraceInformation("MEMBERSHIP_HANDLER_END");
		}
	}
}

/*
 * Decides whether an Exchange event is skipped, using two omit lists loaded from text files found
 * through the executing module. Filter returns true, meaning skip, when the user id is in the
 * users list. It also returns true when an operations list is loaded but lacks the event's
 * operation. That list therefore names the operations to keep.
 */
using Ellavan.Auditing.Services.Lists;
using System;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.ManagementApi.Exchange
{
	internal class ExchangeAuditLogFilter
	{
		private IOmitContainer _omitContainerOperations;

		private IOmitContainer _omitContainerUsers;

		public ExchangeAuditLogFilter()
		{
			InitializeFilters();
		}

		public bool Filter(MaapiExchangeEvent e)
		{
			if (_omitContainerUsers != null && _omitContainerUsers.Contains(e.UserId))
			{
				return true;
			}
			// With no operations list loaded, every event that passes the user check is kept. With
			// a list loaded, an operation that is not listed causes a skip.
			return _omitContainerOperations != null && !_omitContainerOperations.Contains(e.Operation);
		}

		/// <summary>
		/// A list that fails to load stays null and is only traced, so Filter then skips
		/// that container.
		/// </summary>
		private void InitializeFilters()
		{
			// Loads only the lists that are still null, so a list already set is not reloaded.
			if (_omitContainerOperations == null || _omitContainerUsers == null)
			{
				if (_omitContainerOperations == null)
				{
					try
					{
						string filePathByExecModule = ListsUtils.GetFilePathByExecModule("AD_Operation.txt");
						_omitContainerOperations = OmitContainersLoader.LoadOmitContainer(filePathByExecModule);
					}
					catch (Exception ex)
					{
						Trace.TraceWarning("Cannot load omit container for Operations. Any filters will not use that omit list." + ex);
					}
				}
				if (_omitContainerUsers == null)
				{
					try
					{
						string filePathByExecModule2 = ListsUtils.GetFilePathByExecModule("AD_Users.txt");
						_omitContainerUsers = OmitContainersLoader.LoadOmitContainer(filePathByExecModule2);
					}
					catch (Exception ex2)
					{
						Trace.TraceWarning("Cannot load omit container for Operations. Any filters will not use that omit list." + ex2);
					}
				}
			}
		}
	}
}

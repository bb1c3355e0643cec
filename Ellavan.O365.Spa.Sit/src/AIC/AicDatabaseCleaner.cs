/*
 * Deletes hosts from the AIC reporting database by name. DeleteAicHost builds a
 * ConfAicManagerAdapter, lists the hosts it reports and deletes each whose host name is in the
 * given list. The private factories form a chain: an impersonation cache is wrapped in a token
 * provider decorator, which feeds a context runner. That runner yields the action runner handed to
 * the adapter along with the connection string, timeouts and a logger wrapper.
 */
using Common.Logging;
using Ellavan.Common.SitLib.Upload.DataBase.Aic;
using Ellavan.O365.Spa.Sit.Database;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Database.ImpersonationRunner;
using Ellavan.Spa.Common.Sit.Deprecated.Adapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.AIC
{
	internal class AicDatabaseCleaner
	{
		private static ILog _log = LogManager.GetCurrentClassLogger();

		public static void DeleteAicHost(ReportingSettings reportingSettings, DatabaseSettings databaseSettings, IEnumerable<string> hostIdList)
		{
			// The set gives constant-time lookups and ignores duplicate IDs. Matching is against
			// ScanInfo.HostName.
			HashSet<string> hostIdSet = hostIdList.ToHashSet();
			using ConfAicManagerAdapter configAicManager = CreateConfAicManagerAdapter(reportingSettings, databaseSettings);
			// The host list is fully materialised before the first deletion, so deleting never
			// happens while the adapter's enumeration is still running.
			foreach (ScanInfo item in configAicManager.EnumerateHosts().ToList())
			{
				if (hostIdSet.Contains(item.HostName))
				{
					configAicManager.DeleteHost(Properties.Resources.AicScanType, item.HostName);
					_log.Info("Host: " + item.HostName + " was deleted from the database");
				}
			}
		}

		private static ConfAicManagerAdapter CreateConfAicManagerAdapter(ReportingSettings reportingSettings, DatabaseSettings databaseSettings)
		{
			string connectionString = CreateConnectionString(reportingSettings);
			// The user name and password are passed to the runner even when Windows authentication
			// is selected, together with that flag.
			Action<Action> impersonationContextRunner = CreateImpersonationContextProvider(CreateImpersonationTokenProviderCache(CreateImpersonationCache())).GetImpersonationContextRunner(reportingSettings.WindowsAuthentication, reportingSettings.UserName, reportingSettings.Password);
			return new ConfAicManagerAdapter(connectionString, impersonationContextRunner, databaseSettings.ConnectionTimeout, databaseSettings.OperationTimeout, new TraceLoggerAdapter(_log));
		}

		private static IImpersonationContextRunner CreateImpersonationContextProvider(IContextProvider<string, string, string, ImpersonationToken> impersonationTokenProvider)
		{
			return new ImpersonationContextRunner(impersonationTokenProvider);
		}

		private static IContextProvider<string, string, string, ImpersonationToken> CreateImpersonationTokenProviderCache(ImpersonationCache impersonationCache)
		{
			return new ImpersonationTokenProviderCancellationDecorator(impersonationCache);
		}

		private static ImpersonationCache CreateImpersonationCache()
		{
			return new ImpersonationCache(new MonitorResourceLock(), _log);
		}

		private static string CreateConnectionString(ReportingSettings reportingSettings)
		{
			bool windowsAuthentication = reportingSettings.WindowsAuthentication;
			string database = reportingSettings.Database;
			string sqlServerInstance = reportingSettings.SqlServerInstance;
			// With Windows authentication the connection string gets no SQL credentials; the
			// account details reach the database side only through the impersonation runner built
			// above.
			string userName = (windowsAuthentication ? null : reportingSettings.UserName);
			string password = (windowsAuthentication ? null : reportingSettings.Password);
			return Common.SitLib.Upload.Importer.ConnectionStringBuilder.Build(sqlServerInstance, database, "", userName, password);
		}
	}
}

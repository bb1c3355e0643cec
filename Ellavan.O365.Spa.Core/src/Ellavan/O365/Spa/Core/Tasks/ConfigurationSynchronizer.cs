/*
 * Starts the audit subscription for one tenant and, the first time that tenant is seen, stores the
 * current UTC time as its start audit record time in the shared managed-object configuration.
 * Synchronize creates a configuration service wrapper and checks under the configuration lock
 * whether the tenant already has an entry. It then asks the service to start the subscription, and
 * only after that records the start time for a new tenant, disposing the wrapper at the end.
 */
using System;

using Common.Logging;

using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.Tasks
{
	public class ConfigurationSynchronizer : IConfigurationSynchronizer
	{
		private readonly ICreationPolicy<CustomResourceWrapper<IConfigurationService>> _configurationServiceFactory;
		private readonly string _tenant;
		private readonly IManagedObjectConfiguration _configuration;
		private readonly IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> _logWriter;
		private readonly CancellationToken _cancellationToken;
		private readonly IDateTimeProvider _timeProvider;

		public ConfigurationSynchronizer(ICreationPolicy<CustomResourceWrapper<IConfigurationService>> configurationServiceFactory, string tenant, IManagedObjectConfiguration configuration, IDataSetWriter<Ellavan.Spa.Common.Core.Logging.LogEventInfo> logWriter, CancellationToken cancellationToken, IDateTimeProvider timeProvider)
		{
			if (configurationServiceFactory == null)
				throw new ArgumentNullException("configurationServiceFactory");
			if (configuration == null)
				throw new ArgumentNullException("configuration");
			if (logWriter == null)
				throw new ArgumentNullException("logWriter");
			if (timeProvider == null)
				throw new ArgumentNullException("timeProvider");

			this._configurationServiceFactory = configurationServiceFactory;
			this._tenant = tenant;
			this._configuration = configuration;
			this._logWriter = logWriter;
			this._cancellationToken = cancellationToken;
			this._timeProvider = timeProvider;
		}

		private static readonly ILog _logger = LogManager.GetCurrentClassLogger();

		public void Synchronize()
		{
			_logger.Debug("Synchronizing O365 configuration...");

			using (CustomResourceWrapper<IConfigurationService> wrapper = _configurationServiceFactory.Create())
			{
				// initialize start audit records time
				bool isNewTenant = _configuration.ExecuteWithLock(IsNewTenant);

				// A failed subscription start is logged and reported through the log writer but
				// does not end the run, so a new tenant still gets its start time below.
				if (!wrapper.Get().StartSubscription())
				{
					_logger.Error("Can't set subscription for audited system");
					_logWriter.AppendRecord(EventsHelper.CannotSetSubscription());
				}

				// isNewTenant was read before the subscription call, so the recorded time is taken
				// after the subscription was requested.
				if (isNewTenant)
				{
					DateTime utcNow = _timeProvider.UtcNow;
					InitializeStartAuditRecordTime(utcNow);
				}
			}
		}

		#region Private methods

		private void InitializeStartAuditRecordTime(DateTime startAuditRecordTime)
		{
			_configuration.ExecuteWithLock(() =>
			{
				// The tenant check is repeated inside this lock because another caller may have
				// added the tenant since IsNewTenant ran; an existing start time is never
				// overwritten.
				TenantsInfo tenantsInfo = _configuration.TenantsInfo;
				if (!tenantsInfo.Items.ContainsKey(_tenant))
				{
					tenantsInfo.Items.Add(_tenant, new TenantInfo { StartAuditRecordTime = startAuditRecordTime });
					_configuration.TenantsInfo = tenantsInfo;
				}
			});
		}

		private bool IsNewTenant()
		{
			return _configuration.TenantsInfo.Items.ContainsKey(_tenant) == false;
		}

		#endregion
	}
}

/*
 * Handles monitoring plan changes for file server data classification by choosing between a full
 * restart and an in-place plan reload. OnUpdateMonitoringPlans asks HasNewMonitoringPlans which
 * upload mode applies. ForceCompleteUpdate restarts the observer, MonitoringPlanUpdate reloads the
 * matcher's plans while HasUploadData is raised, and any other result does nothing.
 * OnShouldUploadData passes straight through to the base class.
 */
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.FileServersCore
{
	public class FileServersDataClassificationEventsObserver : DataClassificationEventsObserver
	{
		public FileServersDataClassificationEventsObserver(DataDiscoveryConfiguration configuration, IStateInTimeDataMatcher stateInTimeDataMatcher,
			IDataClassificationStatusReader statusReader, IDataClassificationStatusWriter statusWriter, IWorkerController workerController,
			IMemoryManagement memoryManagement, ISitStatusReader sitStatusReader, IDataClassificationVersionValidator versionValidator,
			IDataDiscoveryDataSourceSupportedProperties supportedProperties, ILogWriter logWriter, IThrottlingCommonEventLogger eventLogger)
			: base(configuration, stateInTimeDataMatcher, statusReader, statusWriter, workerController, memoryManagement, sitStatusReader,
				versionValidator, supportedProperties, logWriter, eventLogger)
		{
		}

		protected override bool OnShouldUploadData(LastScanStatus lastScanStatus, out DataDiscoveryUploadMode dataDiscoveryUpload)
		{
			return base.OnShouldUploadData(lastScanStatus, out dataDiscoveryUpload);
		}

		protected override void OnUpdateMonitoringPlans()
		{
			var planChangedStatus = this.HasNewMonitoringPlans();
			if (planChangedStatus == DataDiscoveryUploadMode.ForceCompleteUpdate)
			{
				this.Restart();
			}
			else if (planChangedStatus == DataDiscoveryUploadMode.MonitoringPlanUpdate)
			{
				// The first delegate raises HasUploadData and the second clears it when the using
				// scope is disposed, so the flag drops again even if UpdateMonitoringPlans throws.
				using (new AcquiredFuncInvocation(() => this.HasUploadData = true, () => this.HasUploadData = false))
				{
					this.StateInTimeDataMatcher.UpdateMonitoringPlans();
				}
			}
		}
	}
}

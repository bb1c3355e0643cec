using Ellavan.CommonAPI.Common;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.FileServersCore
{
	public class FileServersDataClassificationEventsObserver : DataClassificationEventsObserver
	{
		protected override bool OnShouldUploadData(LastScanStatus lastScanStatus, out DataDiscoveryUploadMode dataDiscoveryUpload)
		{
			return base.OnShouldUploadData(lastScanStatus, out dataDiscoveryUpload);
		}

		protected override void OnUpdateMonitoringPlans()
		{
			// A full plan change restarts the observer; a SIT-only change keeps it running and
			// refreshes the matcher's plans.
			var planChangedStatus = this.HasNewMonitoringPlans();
			if (planChangedStatus == DataDiscoveryUploadMode.Full)
			{
				this.Restart();
			}
			else if (planChangedStatus == DataDiscoveryUploadMode.SitDataOnly)
			{
				// HasUploadData stays true only while the matcher updates and is reset to false
				// when the scope is disposed.
				using (new AcquiredFuncInvocation(() => this.HasUploadData = true, () => this.HasUploadData = false))
				{
					this.StateInTimeDataMatcher.UpdateMonitoringPlans();
				}
			}
		}
	}
}

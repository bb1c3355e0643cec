/*
 * Immutable set of four time spans, passed by position at construction and read back through
 * properties.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	internal class AicContainerTimeouts
	{
		private readonly TimeSpan aicSessionSnapshotRetentionPeriod;
		private readonly TimeSpan uploadingAicSessionToDbPeriod;
		private readonly TimeSpan removeFromAicSessionPeriod;
		private readonly TimeSpan cleaningPeriod2;

		/// <summary>
		/// The parameter names differ from the properties: settingsRetentionPeriod feeds
		/// AicSessionSnapshotRetentionPeriod, gettingSettingsPeriod feeds
		/// UploadingAicSessionToDbPeriod, removingSettingsPeriod feeds RemoveFromAicSessionPeriod
		/// and cleaningPeriod feeds CleanAicPeriod. No value is checked.
		/// </summary>
		public AicContainerTimeouts ( TimeSpan settingsRetentionPeriod,
			TimeSpan gettingSettingsPeriod,
			TimeSpan removingSettingsPeriod,
			TimeSpan cleaningPeriod )
		{
			aicSessionSnapshotRetentionPeriod = settingsRetentionPeriod;
			uploadingAicSessionToDbPeriod = gettingSettingsPeriod;
			removeFromAicSessionPeriod = removingSettingsPeriod;
			cleaningPeriod2 = cleaningPeriod;
		}

		public TimeSpan UploadingAicSessionToDbPeriod => this.uploadingAicSessionToDbPeriod;

		public TimeSpan RemoveFromAicSessionPeriod => this.removeFromAicSessionPeriod;

		public TimeSpan AicSessionSnapshotRetentionPeriod => this.aicSessionSnapshotRetentionPeriod;

		public TimeSpan CleanAicPeriod => this.cleaningPeriod2;
	}
}

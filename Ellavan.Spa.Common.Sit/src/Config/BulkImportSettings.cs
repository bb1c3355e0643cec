/*
 * Serializable holder of eight integer sizes and counts for bulk imports, set once through the
 * constructor and exposed read-only.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	[Serializable]
	internal class BulkImportSettings
	{
		/// <summary>
		/// Only the constructor assigns these fields, and as instance fields of a Serializable type
		/// they are what binary serialization stores and restores.
		/// </summary>
		private int confSecurityAclMaxBulkSize;
		private int confSecurityAclBulkCount;
		private int confObjectsMaxBulkSize;
		private int confObjectsBulkCount;
		private int confSecurityObjectsBulkCount;
		private int subjectOnObjectBulkCount;
		private int confSubjectMembershipBulkCount;
		private int confObjectsRisksBulkCount;

		/// <summary>
		/// All eight parameters are int, so arguments given in the wrong order still compile and
		/// land in the wrong property. Values, including zero or negative ones, are kept as given,
		/// each under the property of the same name.
		/// </summary>
		public BulkImportSettings ( int confSecurityAclMaxBulkSize,
			int confSecurityAclBulkCount,
			int confObjectsMaxBulkSize,
			int confObjectsBulkCount,
			int confSecurityObjectsBulkCount,
			int subjectOnObjectBulkCount,
			int confSubjectMembershipBulkCount,
			int confObjectsRisksBulkCount )
		{
			this.confSecurityAclMaxBulkSize = confSecurityAclMaxBulkSize;
			this.confSecurityAclBulkCount = confSecurityAclBulkCount;
			this.confObjectsMaxBulkSize = confObjectsMaxBulkSize;
			this.confObjectsBulkCount = confObjectsBulkCount;
			this.confSecurityObjectsBulkCount = confSecurityObjectsBulkCount;
			this.subjectOnObjectBulkCount = subjectOnObjectBulkCount;
			this.confSubjectMembershipBulkCount = confSubjectMembershipBulkCount;
			this.confObjectsRisksBulkCount = confObjectsRisksBulkCount;
		}

		public int ConfSecurityAclMaxBulkSize => this.confSecurityAclMaxBulkSize;

		public int ConfSecurityAclBulkCount => this.confSecurityAclBulkCount;

		public int ConfObjectsMaxBulkSize => this.confObjectsMaxBulkSize;

		public int ConfObjectsBulkCount => this.confObjectsBulkCount;

		public int ConfSecurityObjectsBulkCount => this.confSecurityObjectsBulkCount;

		public int SubjectOnObjectBulkCount => this.subjectOnObjectBulkCount;

		public int ConfSubjectMembershipBulkCount => this.confSubjectMembershipBulkCount;

		public int ConfObjectsRisksBulkCount => this.confObjectsRisksBulkCount;
	}
}

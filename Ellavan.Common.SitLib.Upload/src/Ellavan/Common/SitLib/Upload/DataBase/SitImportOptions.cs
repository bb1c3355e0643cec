/*
 * Holds the tunable batch limits for bulk import. An options object owns one nested
 * BulkImportLimits instance that starts with built-in defaults and can be replaced whole through
 * BulkLimits. Each limit is a plain integer, one size limit or batch count per kind of imported
 * data. Limits are set in the nested constructor and can be changed freely through the properties,
 * and Clone returns an independent copy.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public class SitImportOptions
	{
		private BulkImportLimits limits = new BulkImportLimits();

		public SitImportOptions()
		{
		}

		public BulkImportLimits BulkLimits
		{
			get { return this.limits; }
			// Stores the given object as is, including null, with no check; BulkLimits then
			// returns exactly that reference.
			set { this.limits = value; }
		}

		/// <summary>
		/// Serializable and cloneable, so a limits set can travel as its plain integer fields or be
		/// copied before one caller changes it.
		/// </summary>
		[Serializable]
		public class BulkImportLimits : ICloneable
		{
			private int confSecurityAclMaxBulkSize;
			private int confSecurityAclBulkCount;

			private int confObjectsMaxBulkSize;
			private int confObjectsBulkCount;

			private int confSecurityObjectsBulkCount;
			private int subjectOnOjbectBulkCount;

			private int confSubjectMembershipBulkCount;

			private int confObjectsRisksBulkCount;

			private int sqlPermissionsBulkCount;

			public BulkImportLimits()
			{
				// The two MaxBulkSize limits share one default, and the counts default to either
				// 5000 or 50000. No property checks its value, so zero or negative values are
				// stored as given.
				this.ConfSecurityAclMaxBulkSize = 104857600;
				this.ConfSecurityAclBulkCount = 5000;

				this.ConfObjectsMaxBulkSize = 104857600;
				this.ConfObjectsBulkCount = 5000;

				this.ConfSecurityObjectsBulkCount = 50000;
				this.SubjectOnOjbectBulkCount = 50000;

				this.ConfSubjectMembershipBulkCount = 5000;

				this.ConfObjectsRisksBulkCount = 50000;

				this.SqlPermissionsBulkCount = 50000;
			}

			public int ConfSecurityAclMaxBulkSize
			{
				get
				{
					return this.confSecurityAclMaxBulkSize;
				}
				set
				{
					this.confSecurityAclMaxBulkSize = value;
				}
			}
			public int ConfSecurityAclBulkCount
			{
				get
				{
					return this.confSecurityAclBulkCount;
				}
				set
				{
					this.confSecurityAclBulkCount = value;
				}
			}

			public int ConfObjectsMaxBulkSize
			{
				get
				{
					return this.confObjectsMaxBulkSize;
				}
				set
				{
					this.confObjectsMaxBulkSize = value;
				}
			}
			public int ConfObjectsBulkCount
			{
				get
				{
					return this.confObjectsBulkCount;
				}
				set
				{
					this.confObjectsBulkCount = value;
				}
			}
			public int ConfSecurityObjectsBulkCount
			{
				get
				{
					return this.confSecurityObjectsBulkCount;
				}
				set
				{
					this.confSecurityObjectsBulkCount = value;
				}
			}
			public int SubjectOnOjbectBulkCount
			{
				get
				{
					return this.subjectOnOjbectBulkCount;
				}
				set
				{
					this.subjectOnOjbectBulkCount = value;
				}
			}

			public int ConfSubjectMembershipBulkCount
			{
				get
				{
					return this.confSubjectMembershipBulkCount;
				}
				set
				{
					this.confSubjectMembershipBulkCount = value;
				}
			}

			public int ConfObjectsRisksBulkCount
			{
				get
				{
					return this.confObjectsRisksBulkCount;
				}
				set
				{
					this.confObjectsRisksBulkCount = value;
				}
			}

			public int SqlPermissionsBulkCount
			{
				get
				{
					return this.sqlPermissionsBulkCount;
				}
				set
				{
					this.sqlPermissionsBulkCount = value;
				}
			}

			#region ICloneable Members

			/// <summary>
			/// MemberwiseClone copies each field by value, and every field is an int, so the copy
			/// shares no state with the original.
			/// </summary>
			public object Clone()
			{
				return MemberwiseClone();
			}

			#endregion
		}
	}
}

/*
 * Turns audit conflicts found on domain controllers into warning ServiceRecords, one per flagged
 * category. FormatConflicts walks every controller's conflicts and keeps those whose type fits the
 * requested mask. It routes each kept conflict by exact type to the Auditing or EventLog formatter
 * and gathers the results in a set that drops case-insensitive duplicates. Most message text comes
 * from the virtual conflictMessage template, which subclasses override to change the wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Audit
{
	public class AutoAuditConflictsFormatter : IAuditDataFormatter
	{
		/// <summary>
		/// The format template gets four arguments in this order: category name, policy name,
		/// requirement text and domain name.
		/// </summary>
		protected virtual string conflictMessage
		{
			get { return ADCR_AuditResourcesUI.AutoAuditConflictDetectedMessage; }
		}

		public IList<ServiceRecord> FormatConflicts(IEnumerable<DomainControllerAuditData> auditData, ConflictGroups conflictType)
		{
			HashSet<ServiceRecord> hashSet = new HashSet<ServiceRecord>(new ServiceRecordComparer());
			foreach (DomainControllerAuditData item in auditData)
			{
				foreach (AuditConflict auditConflict in item.AuditConflicts)
				{
					// Subset test: a conflict is kept when all of its type bits lie within
					// conflictType. With conflictType = Auditing | EventLog, both kinds pass. If
					// the two values share no bits, passing EventLog alone gives Auditing &
					// EventLog for an Auditing conflict, which differs from Auditing, so that
					// conflict is skipped.
					if ((auditConflict.ConflictType & conflictType) == auditConflict.ConflictType)
					{
						AddRecords(hashSet, GetConflictRecords(auditConflict));
					}
				}
			}
			// The list follows HashSet enumeration order, not input order. An empty auditData
			// gives an empty list.
			return hashSet.ToList();
		}

		private IEnumerable<ServiceRecord> GetConflictRecords(AuditConflict auditConflict)
		{
			// Matches exact values only, so a type that combines several groups, or any other
			// group, yields no records.
			switch (auditConflict.ConflictType)
			{
			case ConflictGroups.Auditing:
				return FormatAuditingConflicts(auditConflict);
			case ConflictGroups.EventLog:
				return FormatEventLogConflicts(auditConflict);
			default:
				return new List<ServiceRecord>();
			}
		}

		/// <summary>
		/// The first record of each equal group is kept, and later records the comparer deems equal
		/// are dropped.
		/// </summary>
		private void AddRecords(HashSet<ServiceRecord> hashSet, IEnumerable<ServiceRecord> records)
		{
			foreach (ServiceRecord item in records)
			{
				if (!hashSet.Contains(item))
				{
					hashSet.Add(item);
				}
			}
		}

		private IEnumerable<ServiceRecord> FormatEventLogConflicts(AuditConflict auditConflict)
		{
			// Each category bit set in ConflictCategories adds one Warning record whose source is
			// the domain name. A conflict with both bits set therefore yields two records.
			ChangeProviderType changeProviderType = ChangeProviderType.Common;
			List<ServiceRecord> list = new List<ServiceRecord>();
			if ((auditConflict.ConflictCategories & ConflictCategories.MaximumLogSize) == ConflictCategories.MaximumLogSize)
			{
				list.Add(new ServiceRecord(string.Format(conflictMessage, ADCR_AuditResourcesUI.MaximumLogSizeString, auditConflict.PolicyName, ADCR_AuditResourcesUI.MaximumLogSizeRequirement, auditConflict.DomainName), auditConflict.DomainName, Status.Warning, changeProviderType.ToString()));
			}
			if ((auditConflict.ConflictCategories & ConflictCategories.RetentionMethod) == ConflictCategories.RetentionMethod)
			{
				list.Add(new ServiceRecord(string.Format(conflictMessage, ADCR_AuditResourcesUI.RetentionMethodString, auditConflict.PolicyName, ADCR_AuditResourcesUI.RetentionMethodRequirement, auditConflict.DomainName), auditConflict.DomainName, Status.Warning, changeProviderType.ToString()));
			}
			return list;
		}

		private IEnumerable<ServiceRecord> FormatAuditingConflicts(AuditConflict auditConflict)
		{
			ChangeProviderType changeProviderType = ChangeProviderType.Common;
			List<ServiceRecord> list = new List<ServiceRecord>();
			if ((auditConflict.ConflictCategories & ConflictCategories.AccountManagement) == ConflictCategories.AccountManagement)
			{
				list.Add(new ServiceRecord(string.Format(conflictMessage, ADCR_AuditResourcesUI.AuditAccountManagementString, auditConflict.PolicyName, ADCR_AuditResourcesUI.AuditAccountManagementRequirement, auditConflict.DomainName), auditConflict.DomainName, Status.Warning, changeProviderType.ToString()));
			}
			if ((auditConflict.ConflictCategories & ConflictCategories.DirectoryServiceAccess) == ConflictCategories.DirectoryServiceAccess)
			{
				list.Add(new ServiceRecord(string.Format(conflictMessage, ADCR_AuditResourcesUI.DirectoryServiceAccessString, auditConflict.PolicyName, ADCR_AuditResourcesUI.DirectoryServiceAccessRequirement, auditConflict.DomainName), auditConflict.DomainName, Status.Warning, changeProviderType.ToString()));
			}
			if ((auditConflict.ConflictCategories & ConflictCategories.ManageAuditing) == ConflictCategories.ManageAuditing)
			{
				// Uses its own two-argument template (policy name, domain name) instead of
				// conflictMessage, so overriding conflictMessage does not change this message.
				list.Add(new ServiceRecord(string.Format(ADCR_AuditResourcesUI.AutoAuditConflictDetectedMessageMgmtRole, auditConflict.PolicyName, auditConflict.DomainName), auditConflict.DomainName, Status.Warning, changeProviderType.ToString()));
			}
			if ((auditConflict.ConflictCategories & ConflictCategories.AuditLogonEvents) == ConflictCategories.AuditLogonEvents)
			{
				list.Add(new ServiceRecord(string.Format(conflictMessage, ADCR_AuditResourcesUI.AuditLogonEventsString, auditConflict.PolicyName, ADCR_AuditResourcesUI.AuditLogonEventsRequirement, auditConflict.DomainName), auditConflict.DomainName, Status.Warning, changeProviderType.ToString()));
			}
			return list;
		}

		public IList<ServiceRecord> FormatErrors(DomainControllerAuditData data)
		{
			// Always throws NotSupportedException, because this formatter produces only conflict
			// records.
			throw new NotSupportedException();
		}

		internal sealed class ServiceRecordComparer : IEqualityComparer<ServiceRecord>
		{
			public bool Equals(ServiceRecord x, ServiceRecord y)
			{
				return x.Equals(y, StringComparison.OrdinalIgnoreCase, false);
			}

			/// <summary>
			/// Builds the hash from five fields joined and uppercased, so records that differ only
			/// in letter case hash alike. The case-insensitive Equals needs this for the set to
			/// treat them as duplicates.
			/// </summary>
			public int GetHashCode(ServiceRecord record)
			{
				string[] parts = new string[5];
				parts[0] = record.Message;
				parts[1] = record.ProductModule.ToString();
				parts[2] = record.Source.ToString();
				parts[3] = record.Status.ToString();
				parts[4] = record.Registered.ToString();
				return string.Concat(parts).ToUpper().GetHashCode();
			}
		}
	}
}

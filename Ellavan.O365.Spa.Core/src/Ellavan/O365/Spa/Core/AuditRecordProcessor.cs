/*
 * Filters incoming audit records and forwards the survivors to a downstream writer. The view-scope
 * flag and three exclusion sets are read from configuration under its lock in the constructor and
 * then kept in fields. For each record, operations in the bypass set (access, view, search and
 * anonymous link events) are dropped outright unless view scope is enabled. Every other record
 * goes through the site exclusion check, and the bypass operations also go through the item and
 * account checks. Dispose releases the writer only when ownership was handed over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Data;
using static Ellavan.Spa.Common.Utils;
using Common.Logging;

namespace Ellavan.O365.Spa.Core
{
    public sealed class AuditRecordProcessor : IEventProcessor<AuditRecord>, IDisposable
	{
		/// <summary>
		/// When true, bypass-set operations are kept and filtered instead of being dropped
		/// outright.
		/// </summary>
		private readonly bool m_BypassFilter;

		/// <summary>
		/// Only the three-argument constructor can make this true.
		/// </summary>
		private readonly bool m_OwnsWriter;

		private readonly IDataSetWriter<AuditRecord> m_NextWriter;

		private readonly HashSet<Operation> m_BypassOperations;

		private readonly HashSet<string> m_ExcludedSites;

		private readonly HashSet<string> m_ExcludedItems;

		private readonly HashSet<string> m_ExcludedAccounts;

        private static readonly ILog m_Log = LogManager.GetCurrentClassLogger();

		/// <summary>The writer is not owned: EventProcessorFactory hands the same writer to every processor it makes.</summary>
		public AuditRecordProcessor(IManagedObjectConfiguration config, IDataSetWriter<AuditRecord> writer)
			: this(config, writer, false)
		{
		}

		public AuditRecordProcessor(IManagedObjectConfiguration config, IDataSetWriter<AuditRecord> writer, bool ownsWriter)
		{
			m_BypassOperations = CreateBypassOperations();
			m_BypassFilter = config.ExecuteWithLock(() => config.Configuration.AuditConfiguration.ViewScope.Enabled);
			// All three sets are fetched in a single locked call, so they reflect one
			// configuration state. The item locations become the site exclusions, and the view
			// item locations become the item exclusions.
			ExclusionSets<HashSet<string>, HashSet<string>, HashSet<string>> exclusions = config.ExecuteWithLock(() => new ExclusionSets<HashSet<string>, HashSet<string>, HashSet<string>>(
				config.ExcludedItemLocations.Clone(CreateStrategy.CreateNoCopy),
				config.ExcludedViewItemLocations.Clone(CreateStrategy.CreateNoCopy),
				config.ExcludedAccounts.Clone(CreateStrategy.CreateNoCopy)));
			m_ExcludedSites = exclusions.GetFirst();
			m_ExcludedItems = exclusions.GetSecond();
			m_ExcludedAccounts = exclusions.GetThird();
			m_OwnsWriter = ownsWriter;
			m_NextWriter = writer;
		}

		public void ProcessEvent(AuditRecord source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			bool isBypassOperation = m_BypassOperations.Contains(source.GetOperation());
			// Worked cases: with the flag off, FileAccessed is in the set and is logged and
			// dropped. An operation outside the set gets only the site check. With the flag on,
			// PageViewed goes through the site, item and account checks in turn.
			if (m_BypassFilter || !isBypassOperation)
			{
				if (IsExcludedSite(source))
				{
					m_Log.Debug("Detected excluded site, skipping: " + source.ObjectId);
					return;
				}
				if (isBypassOperation)
				{
					if (IsExcludedItem(source))
					{
						m_Log.Debug("Detected excluded item, skipping: " + source.ObjectId);
						return;
					}
					if (IsExcludedAccount(source))
					{
						m_Log.Debug("Detected excluded account, skipping: " + source.UserId);
						return;
					}
				}
				SaveRecord(source);
			}
			else
			{
				m_Log.DebugFormat(CultureInfo.InvariantCulture, "Detected operation to be filtered out: {0}, id={1}", new object[2] { source.Operation, source.ObjectId });
			}
		}

		private bool IsExcludedSite(AuditRecord eventData)
		{
			// Any wildcard pattern matching ObjectId excludes the record. An empty set matches
			// nothing.
			return m_ExcludedSites.Any((string x) => UrlUtils.IsMatchWildcard(x, eventData.ObjectId));
		}

		private bool IsExcludedItem(AuditRecord eventData)
		{
			return m_ExcludedItems.Any((string x) => UrlUtils.IsMatchWildcard(x, eventData.ObjectId));
		}

		private bool IsExcludedAccount(AuditRecord eventData)
		{
			// Accounts are matched against UserId with RegexUtils wildcards, not the URL matcher
			// used for sites and items.
			return m_ExcludedAccounts.Any((string x) => RegexUtils.IsMatchWildcard(x, eventData.UserId));
		}

		private void SaveRecord(AuditRecord eventData)
		{
			// Only SharePointBaseAuditRecord carries UserAgent; other record types log an empty
			// string in its place.
			SharePointBaseAuditRecord sharePointBaseAuditRecord = eventData as SharePointBaseAuditRecord;
			m_Log.DebugFormat(CultureInfo.InvariantCulture, "Processing operation: {0}, creationTime={1}, operationName={2}, userAgent={3}", new object[4]
			{
				eventData.ObjectId,
				eventData.CreationTime,
				eventData.Operation,
				(sharePointBaseAuditRecord != null) ? sharePointBaseAuditRecord.UserAgent : string.Empty
			});
			m_NextWriter.AppendRecord(eventData);
		}

		/// <summary>
		/// The seven operations treated as view-type events, which are dropped unless view scope is
		/// enabled.
		/// </summary>
		private static HashSet<Operation> CreateBypassOperations()
		{
			HashSet<Operation> operations = new HashSet<Operation>
			{
				Operation.AnonymousLinkUsed,
				Operation.FileAccessed,
				Operation.FileAccessedExtended,
				Operation.PageViewed
			};
			operations.Add(Operation.PageViewedExtended);
			operations.Add(Operation.SearchQueryPerformed);
			operations.Add(Operation.SearchQueryPerformedExtended);
			return operations;
		}

		/// <summary>
		/// A writer passed with ownsWriter false is left open, and disposing it remains the
		/// caller's job.
		/// </summary>
		public void Dispose()
		{
			if (m_OwnsWriter)
			{
				m_NextWriter.Dispose();
			}
		}
	}
}

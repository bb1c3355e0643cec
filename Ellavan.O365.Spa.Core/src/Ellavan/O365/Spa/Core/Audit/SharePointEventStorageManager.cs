/*
 * Pulls audit content for the current tenant from a management service, filters the records, hands
 * them to an event processor and records progress in shared configuration. StoreEvents builds at
 * most one time window, from the tenant's saved start time to now, and clamps it to just under
 * seven days. It then walks each available content notification in that window. For each
 * notification, records are deduplicated, classified, preprocessed against the tenant's event
 * cache and passed on, while unparseable raw data goes to a separate cache. The caches are touched
 * only between cache.Lock and cache.Unlock, and tenant timestamps only inside
 * Utils.ExecuteWithLock on the configuration.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.SharePoint.Interfaces.ManagementApi;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Ellavan.O365.Spa.Core.Audit
{
	/// <summary>
	/// Instances keep no progress of their own: everything lives in the configuration and the keyed
	/// cache, so each StoreEvents call resumes from the saved StartAuditRecordTime.
	/// </summary>
	public class SharePointEventStorageManager
	{
		/// <summary>
		/// Every reference dependency passes through Throw.IfNullElseReturn before it is stored;
		/// the cancellation token is a struct, so it is stored as given and checked once per
		/// content notification.
		/// </summary>
		public SharePointEventStorageManager(
			IManagedObjectConfiguration configuration,
			IEventProcessor<AuditRecord> recordProcessor,
			IKeyedEventCacheManager<string, AuditRecord, string> cache,
			IHealthDataProvider logWriter,
			ICreationPolicy<CustomResourceWrapper<IManagementDataService>> serviceProvider,
			IAuditRecordClassifier recordClassifier,
			CancellationToken cancellationToken,
			IDateTimeProvider timeProvider
		)
		{
			this.configuration = Throw.IfNullElseReturn(configuration, "configuration");
			this.recordProcessor = Throw.IfNullElseReturn(recordProcessor, "recordProcessor");
			this.cache = Throw.IfNullElseReturn(cache, "cache");
			this.logWriter = Throw.IfNullElseReturn(logWriter, "logWriter");
			this.serviceProvider = Throw.IfNullElseReturn(serviceProvider, "serviceProvider");
			this.timeProvider = Throw.IfNullElseReturn(timeProvider, "timeProvider");
			this.recordClassifier = Throw.IfNullElseReturn(recordClassifier, "recordClassifier");
			this.cancellationToken = cancellationToken;
		}

		///<summary>
		///Stores sharepoint events
		///</summary>
		///<returns>True if events was successfully stored. False otherwise.</returns>
		public bool StoreEvents()
		{
			if (!CheckAllowStoreEvents())
			{
				log.Debug($"{typeof(AuditRecord).Name} Skip events collection - Product is in Offline mode");
				return true;
			}

			return StoreEventsInternal();
		}

		private bool StoreEventsInternal()
		{
			bool retVal = true;

			log.Info($"{typeof(AuditRecord).Name} Start events collection.");

			// The wrapper is disposed at the end of this block, so the service returned by
			// wrapper.Get() is used only inside it.
			using (var wrapper = serviceProvider.Create())
			{
				var tenant = wrapper.Get().Tenant;
				// Works on a copy taken under the configuration lock; updates made later in the
				// run go to configuration.TenantsInfo directly, not to this copy.
				var tenantsInfo = GetTenantsInfoCopy();
				var tenantInfo = tenantsInfo.Items.TryGetValue(tenant, null);
				// A tenant with no entry is reported as a failure rather than being collected from
				// DefaultStartTime.
				if (tenantInfo == null)
				{
					log.ErrorFormat(CultureInfo.InvariantCulture, "Collection status of the tenant {0} was not found", tenant);
					return false;
				}

				var contentFilters = CreateContentFilters(tenant, tenantInfo, tenantsInfo.DefaultStartTime);
				DateTime? prevLastCollectionTime = GetLastCollectionTime(tenantInfo);
				// Clamping uses LastCollectionTime, which marks when collection last ran, not
				// StartAuditRecordTime, which marks the creation time of the last processed
				// notification.
				contentFilters.ForEach(
					cf => SetValidContentFilterDates(cf, prevLastCollectionTime)
				);

				foreach (var cf in contentFilters)
				{
					// A window that fails or has no content marks the run as failed, but the
					// remaining filters are still processed.
					if (!StoreEventsForTimeWindow(wrapper.Get(), cf, tenant))
					{
						retVal = false;
					}

					// LastCollectionTime moves to now even when the window returned false, so the
					// next run measures its gap from this attempt.
					UpdateTenantLastCollectionTime(tenant, timeProvider.UtcNow);
				}
			}

			log.Info($"{typeof(AuditRecord).Name} Events collection finished");
			return retVal;
		}

		private void SetValidContentFilterDates(ContentFilter contentFilter, DateTime? previousLastCollectionTime)
		{
			// Example: a StartTime 10 days before EndTime exceeds 6 d 23 h 50 m, so StartTime
			// becomes EndTime minus 6 d 23 h 50 m, and about 3 days 10 minutes of older content
			// are given up.
			var maxTimeWindowInterval = new TimeSpan(6, 23, 50, 0);
			var maxGap = new TimeSpan(1, 0, 0, 0);

			// The filter window period must be less than maxTimeWindowInterval
			var endTime = contentFilter.EndTime.ToUniversalTime();
			if (endTime - contentFilter.StartTime.ToUniversalTime() > maxTimeWindowInterval)
			{
				var startTime = contentFilter.EndTime.Subtract(maxTimeWindowInterval);

				// The lost period is reported only when there was no previous run, or the previous
				// run was at least one day before EndTime; a last collection 2 hours ago clamps
				// silently.
				if(!previousLastCollectionTime.HasValue || contentFilter.EndTime.ToUniversalTime() - previousLastCollectionTime.Value.ToUniversalTime() >= maxGap)
				{
					logWriter.AppendRecord(EventsHelper.CannotGetSubscriptionContentEvents(contentFilter.StartTime, startTime));

					log.ErrorFormat(CultureInfo.InvariantCulture, "Cannot get subscription content events for the period {0:G} - {1:G}", contentFilter.StartTime, startTime);
				}

				contentFilter.StartTime = startTime;
			}
		}

		private bool StoreEventsForTimeWindow(
			IManagementDataService managementService,
			ContentFilter contentFilter,
			string tenant
		)
		{
			// Seeds the comparison, so a first notification created exactly at StartTime counts as
			// the same time, and the caches are not cleared for it.
			DateTime prevTime = contentFilter.StartTime;
			bool isRecordsStored = false;

			log.InfoFormat(CultureInfo.InvariantCulture, "Retrieving available content. Parameters: {0}", contentFilter.ContentType, contentFilter.StartTime, contentFilter.EndTime);
			long nCounter = 0;
			var availableContent = managementService.GetAvailableContent(contentFilter);
			foreach (var currContent in availableContent)
			{
				var currTime = GetCreatedTime(currContent);
				// True when this notification's creation time differs from the previous one; it is
				// passed as force, which clears both caches before this notification's items are
				// appended.
				var isLastTime = !TimeUtils.Equals(prevTime, currTime);

				log.TraceFormat(CultureInfo.InvariantCulture, "Processing content: {0}. Creation time: {1}", contentFilter.ContentType, currTime);
				// Throws OperationCanceledException between notifications; status and caches
				// already saved for earlier notifications stay as they are.
				cancellationToken.ThrowIfCancellationRequested();

				// Filled by the parse-error callback while GetRecords runs, so it holds raw data
				// for this notification only.
				List<string> listBadRecords = new List<string>();
				IEnumerable<AuditRecord> records =
					managementService.GetRecords(currContent, (sender, e) => ManagementAuditRecordParseError(sender, e, listBadRecords))?.
					Distinct(new AuditArchive.AuditRecordEqualityComparer());
				
				var classifiedRecords = recordClassifier.GetClassifiedRecordsIfEnabled(records, logWriter);

				log.TraceFormat(CultureInfo.InvariantCulture, "Content processed: {0}. Creation time: {1}", contentFilter.ContentType, currTime);

				List<AuditRecord> recordsToCache = new List<AuditRecord>();
				// nCounter is cumulative across all notifications in the window, so the trace
				// below reports a running total.
				classifiedRecords.ForEach(record =>
				{
					if (ProcessRecord(tenant, record))
					{
						recordsToCache.Add(record);
						nCounter++;
					}
				});

				log.TraceFormat(CultureInfo.InvariantCulture, "{0} records have been cached (processed). Content type: {1}, Content created stamp: {2}", nCounter, currContent.ContentType, currContent.GetContentCreated());

				// The next run's window starts at this notification's creation time.
				UpdateCollectionStatus(tenant, currTime);
				SaveBadRecords(tenant, recordsToCache, listBadRecords, isLastTime);

				prevTime = currTime;
				isRecordsStored = true;
			}

			log.InfoFormat(CultureInfo.InvariantCulture, "{0} records have been stored for operation {1} (processed).", nCounter, contentFilter.ContentType);
			// True only if at least one notification was enumerated; an empty window returns
			// false.
			return isRecordsStored;
		}

		private bool ProcessRecord(string tenant, AuditRecord record)
		{
			// A record passes only if the tenant's event cache accepts it in PreprocessEvent and,
			// for a Teams product, IsTeamsRecord also holds; only records that pass reach
			// recordProcessor.
			bool result = PreprocessRecord(tenant, record);
			if (result)
			{
				if (ProductInfo.Get().IsTeams)
					result = IsTeamsRecord(record);
			}

			if (result)
			{
				recordProcessor.ProcessEvent(record);
			}
			else if (log.IsDebugEnabled)
			{
				log.DebugFormat(CultureInfo.InvariantCulture, "The record has been skipped. RecordInfo: {0}.", GetRecordInfo(record));
			}

			return result;
		}

		private bool IsTeamsRecord(AuditRecord record)
		{
			// Only file-operation and sharing records whose ItemType is File or Folder, in any
			// case, can qualify; after that, any one of the four UserId or UserKey patterns below
			// accepts the record.
			if (!(record is SharePointFileOperationsAuditRecord) && !(record is SharePointSharingAuditRecord))
				return false;

			const StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase;
			SharePointBaseAuditRecord sharePointRecord = (SharePointBaseAuditRecord)record;
			if (!sharePointRecord.ItemType.Equals("File", comparisonType) && !sharePointRecord.ItemType.Equals("Folder", comparisonType))
				return false;

			const string teamsLinkKeyword = "/teams/";
			// case 1: Teams Channel File Upload
			if (ContainsIC(record.UserId, teamsLinkKeyword, comparisonType))
				return true;

			const string blockDownloadKeyword = "urn:spo:igdid:";
			// case 2: Teams File Download
			if (ContainsIC(record.UserKey, blockDownloadKeyword, comparisonType))
				return true;
    
			// case 3: Teams Background Files
			const string backgroundKeyword = ".BlockAccess.";
			if (ContainsIC(record.UserKey, backgroundKeyword, comparisonType))
				return true;

			// case 4: Teams General
			if (string.Equals(record.UserKey, "_xoxo_-1", comparisonType))
				return true;
			
			return false;
		}

		private static bool ContainsIC(string str1, string str2, StringComparison stringComparison)
		{
			// When str1 is null the lifted comparison null >= 0 is false, so a missing UserId or
			// UserKey never matches.
			return str1?.IndexOf(str2, stringComparison) >= 0;
		}

		/// <summary>
		/// Each unparseable item is logged, raised as a generic health event, and its raw data is
		/// kept for the not-parsed cache.
		/// </summary>
		private void ManagementAuditRecordParseError(object sender, AuditRecordParseErrorEventArgs e, ICollection<string> listBadRecords)
		{
			log.Warn("Audit record parse error: " + e.Data + "\r\n", e.Exception);
			logWriter.AppendRecord(EventsHelper.GetGenericErrorEvent(e.Data));
			listBadRecords.Add(e.Data);
		}

		private static string GetRecordInfo(AuditRecord record)
		{
			return string.Format(CultureInfo.InvariantCulture, "Id: {0}, Operation: {1}, Creation time: {2}, Object ID: {3}", record.Id, record.Operation, record.CreationTime, record.ObjectId);
		}

		private bool PreprocessRecord(string tenant, AuditRecord record)
		{
			bool retVal;
			// The keyed cache is shared, so the finally block releases the lock even when
			// PreprocessEvent throws.
			cache.Lock();
			try
			{
				retVal = cache.GetEventCache(tenant).PreprocessEvent(record);
			}
			finally
			{
				cache.Unlock();
			}
			return retVal;
		}
		/// <summary>
		/// Stores both the accepted records and the raw unparsed data, each in its own tenant
		/// cache, and saves both caches when either one changed.
		/// </summary>
		private void SaveBadRecords(string tenant, ICollection<AuditRecord> recordsToCache, ICollection<string> badRecords, bool force)
		{
			cache.Lock();
			try
			{
				var tmpCache = cache.GetEventCache(tenant);
				var badRecordsCache = cache.GetNotParsedEventCache(tenant);
				// The | evaluates both sides, so both caches are updated in this call.
				if ((ValidateToSaving(recordsToCache, tmpCache, force) | ValidateToSaving(badRecords, badRecordsCache, force)))
				{
					log.DebugFormat(CultureInfo.InvariantCulture, "The records have been saved to the cache. Tenant ID: {0}", tenant);
					// Both the event cache and the unreadable-record cache are saved.
					tmpCache.Save();
					badRecordsCache.Save();
				}
			}
			finally
			{
				cache.Unlock();
			}
		}

		/// <summary>
		/// With forceSave, the cache is emptied first, and a cache that held items counts as
		/// changed even if records is empty. Example: forceSave is true, the cache holds 3 items
		/// and records is empty; the cache is cleared and the method returns true, so the caller
		/// saves an empty cache. With forceSave false and 2 records, they are appended to the
		/// existing items and it returns true.
		/// </summary>
		private static bool ValidateToSaving<T>(ICollection<T> records, IEventCache<T> cache, bool forceSave)
		{
			bool forced = false;
			if (forceSave)
			{
				forced = cache.GetItems().Any();
				cache.Clear();
			}
			bool hasItems = forced || records.Any();
			if (hasItems)
				records.ForEach(cache.AppendRecord);
			return hasItems;
		}

		private void UpdateTenantLastCollectionTime(string tenant, DateTime time)
		{
			// Writes back through the TenantsInfo setter only when the stored value is absent or
			// differs; a tenant missing from the dictionary is left unchanged.
			Utils.ExecuteWithLock(configuration, () =>
			{
				var tenantsInfo = configuration.TenantsInfo;
				if (tenantsInfo.Items.TryGetValue(tenant, out var info)  &&
					(!info.LastCollectionTime.HasValue || IsDifferent(info.LastCollectionTime.Value, time))
					)
				{
					info.LastCollectionTime = time.ToUniversalTime();
					configuration.TenantsInfo = tenantsInfo;
				}
			});
		}


		private void UpdateCollectionStatus(string tenant, DateTime time)
		{
			// Uses the result-returning form of ExecuteWithLock and writes back only when
			// something changed.
			Utils.ExecuteWithLock(configuration, () =>
			{
				var tenantsInfo = configuration.TenantsInfo;
				bool hasChanges = UpdateInformationAboutTenant(tenantsInfo, tenant, time);
				if (hasChanges)
					configuration.TenantsInfo = tenantsInfo;
				return hasChanges;
			});
		}

		private static bool IsDifferent(DateTime time1, DateTime time2)
		{
			return !TimeUtils.Equals(time1, time2);
		}

		/// <summary>
		/// Adds a new TenantInfo for an unknown tenant; otherwise it replaces StartAuditRecordTime
		/// only when TimeUtils.Equals reports a difference. The stored time is always converted to
		/// UTC.
		/// </summary>
		private static bool UpdateInformationAboutTenant(TenantsInfo tenantsInfo, string tenant, DateTime time)
		{
			bool retVal = false;
			if (tenantsInfo.Items.TryGetValue(tenant, out var value))
			{
				retVal = !TimeUtils.Equals(value.StartAuditRecordTime, time);
				if (retVal)
				{
					value.StartAuditRecordTime = time.ToUniversalTime();
				}
			}
			else
			{
				TenantInfo toAdd = new TenantInfo
				{
					StartAuditRecordTime = time.ToUniversalTime()
				};
				tenantsInfo.Items.Add(tenant, toAdd);
				retVal = true;
			}

			return retVal;
		}

		private static DateTime GetCreatedTime(ContentNotification availableContent)
		{
			return availableContent.GetContentCreated();
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "The object is added to a collection and should be disposed later")]
		private HashSet<ContentFilter> CreateContentFilters(string tenant, TenantInfo tenantInfo, DateTime startTime)
		{
			HashSet<ContentFilter> filters = new HashSet<ContentFilter>();

			// Comes from the tenant's StartAuditRecordTime, or from the default start time when
			// that is unset.
			DateTime start = GetStartTime(tenantInfo, startTime);
			DateTime end = timeProvider.UtcNow;

			// Compares general date/time strings in the current culture, which typically show
			// whole seconds, so a start and now in the same second give no filter. For example,
			// 10:00:00.2 and 10:00:00.9 skip collection, and StoreEventsInternal then returns true
			// without touching LastCollectionTime.
			if (start.ToString("G") != end.ToString("G"))
			{
				filters.Add(new ContentFilter
				{ 
					ContentType = ContentType.All,
					StartTime = start,
					EndTime = end
				});
			}
			else
			{
				log.InfoFormat(CultureInfo.InvariantCulture, "Skip events collection - Start collection time equals to now (UTC) for the tenant {0}", tenant);
			}

			return filters;
		}

		private TenantsInfo GetTenantsInfoCopy()
		{
			// The copy is built inside the configuration lock, so it is not read while another
			// caller is writing TenantsInfo.
			return Utils.ExecuteWithLock(configuration, () => new TenantsInfo(configuration.TenantsInfo));
		}

		private static DateTime GetStartTime(TenantInfo tenantInfo, DateTime defaultTime)
		{
			return (tenantInfo?.StartAuditRecordTime ?? defaultTime).ToUniversalTime();
		}

		private static DateTime? GetLastCollectionTime(TenantInfo tenantInfo)
		{
			return tenantInfo?.LastCollectionTime;

		}
		private static bool CheckAllowStoreEvents()
		{
			return true;
		}

		private static readonly ILog log = LogManager.GetCurrentClassLogger();
		private static readonly string typeName = typeof(AuditRecord).Name;

		private readonly IAuditRecordClassifier recordClassifier;
		private readonly IManagedObjectConfiguration configuration;
		private readonly IEventProcessor<AuditRecord> recordProcessor;
		/// <summary>
		/// Keyed by tenant; it holds a per-tenant event cache and a not-parsed cache, and every
		/// access here is wrapped in Lock and Unlock.
		/// </summary>
		private readonly IKeyedEventCacheManager<string, AuditRecord, string> cache;
		private readonly IHealthDataProvider logWriter;
		private readonly ICreationPolicy<CustomResourceWrapper<IManagementDataService>> serviceProvider;
		private readonly CancellationToken cancellationToken;
		private readonly IDateTimeProvider timeProvider;
	}
}

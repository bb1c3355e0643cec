/*
 * Counts licensed objects from the shared Active Directory snapshot and records the counts for one
 * audit archive and managed object. Process checks the snapshot details in
 * Singleton<SuperSettings>.Instance.SharedData, scans that snapshot for counters still at zero,
 * writes each counter through LicenseUsageManager and, for user counters, stores per-folder counts
 * through MspLicenseStorage. The counter list is written back to shared data, so counters that
 * already hold a nonzero value are not rescanned on later calls. Which counters exist and which
 * collector is used depend on whether the archive id matches Constants.MspWorkflowCreadentialsId
 * or Constants.ExchangeOnlineCredentialsId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.Licensing.ObjectCounters;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;

namespace Ellavan.ADA.Workflow.Common
{
	public class LicenseHandler : IChangeHandler
	{
		private string _domainName;
		private readonly Guid _auditArchiveId;
		private readonly Guid _managedObjectId;
		/// <summary>
		/// Read once in the constructor; its AdMspCountingMode is passed to the MSP user counter.
		/// </summary>
		private LicenseCountingSettings _settings;

		public LicenseHandler(string domainName, Guid auditedSystemId, Guid managedObjectId)
		{
			_domainName = domainName;
			_auditArchiveId = auditedSystemId;
			_managedObjectId = managedObjectId;
			_settings = LicenseCountingSettingsManager.GetSettings();
		}

		public void Process(IEnumerable<IChange> changes = null)
		{
			ProcessInternal();
		}

		/// <summary>
		/// Fails when the name is empty, the time is before the Win32 file-time minimum, or the
		/// error log reports errors; ProviderSnapshotCollector's reset leaves an empty name, so
		/// after a failed collection no counting happens here.
		/// </summary>
		private static bool IsSnapshotValid(SnapshotInformation snapshotInfo)
		{
			if (string.IsNullOrEmpty(snapshotInfo.Name))
			{
				Trace.TraceInformation(Resources.NLT_LIC_COUNTING_SNAPSHOT_NOT_FOUND);
				return false;
			}

			if (snapshotInfo.TimeOfSnapshot < Ellavan.Common.Services.Time.DateTimeFunctions.Win32FileTimeMinValue)
			{
				Trace.TraceInformation(Resources.NLT_LIC_COUNTING_INVALID_TIME + Ellavan.Common.Services.Time.DateTimeFunctions.DateTimeToUnderscoreString(snapshotInfo.TimeOfSnapshot));
				return false;
			}

			if (ErrorLogHelper.CheckLogForErrorsSafe(snapshotInfo.ErrorLogName))
			{
				Trace.TraceInformation(Resources.NLT_LIC_COUNT_SNAP_HAS_ERRORS + snapshotInfo.ErrorLogName);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only for the MSP archive id is a zero count skipped; for any other archive a counter
		/// with Count 0 is still written.
		/// </summary>
		private bool CanCountLicense(ObjectsCount counter)
		{
			var result = true;
			if (_auditArchiveId == Guid.Parse(Constants.MspWorkflowCreadentialsId))
			{
				result = counter.Count != 0;
			}

			return result;
		}

		private void ProcessInternal()
		{
			Trace.TraceInformation(Resources.NLT_LIC_CALCULATING + _auditArchiveId.ToString());
			var sharedData = Singleton<SuperSettings>.Instance.SharedData;
			if (!IsSnapshotValid(sharedData.ActiveDirectorySnapshotInformation))
			{
				return;
			}

			sharedData.ObjectsCount = InitLicensingCountersInfo(sharedData, sharedData.ObjectsCount);
			foreach (var counter in sharedData.ObjectsCount)
			{
				// Each counter has its own try block, so one failed write is traced and the
				// remaining counters are still processed.
				try
				{
					if (!CanCountLicense(counter))
					{
						Trace.TraceInformation(Resources.NLT_LIC_MSPCREDS_OBJECT_COUNT_ZERO, counter.ObjectType);
						continue;
					}

					Trace.TraceInformation(Resources.NLT_LIC_COUNT_VALUE, counter.ObjectType, counter.Count);
					LicenseUsageManager.WriteUsedLicensesCount(_auditArchiveId, _managedObjectId, counter);
					Trace.TraceInformation(Resources.NLT_LIC_COUNT_UPDATED, counter.ObjectType);
					UpdateLongTermCount(counter);
				}
				catch (Exception ex)
				{
					Trace.TraceInformation(Resources.NLT_LIC_COUNT_ERROR, ex);
				}
			}

			Trace.TraceInformation(Resources.NLT_FINISH_TASK);
		}

		/// <summary>
		/// An empty list is first replaced by this archive's defaults; each counter at Count 0 is
		/// then scanned from the snapshot and replaced at its index by the collector's result,
		/// while a failed scan is traced and leaves the original counter in place.
		/// </summary>
		private List<ObjectsCount> InitLicensingCountersInfo(SharedDataCollectionSettings settings, List<ObjectsCount> counters)
		{
			if (counters.Count == 0)
			{
				counters = CreateDefaultObjectsCount().ToList();
			}

			for (var counterIndex = 0; counterIndex < counters.Count; counterIndex++)
			{
				var counter = counters[counterIndex];
				if (IsSnapshotSucceedAndAllowCounting(counter, settings.ActiveDirectorySnapshotInformation))
				{
					// A new collector is built for each counter that needs scanning; it is null
					// for other archive ids, which leaves the counter as it was.
					var objectCounter = GetLicenseCountCollector(_domainName);
					if (objectCounter != null)
					{
						try
						{
							Trace.TraceInformation(Resources.NLT_LIC_INIT_SCAN_OBJTYPE_START, counter.ObjectType);
							var reader = new SnapshotObjectReader(objectCounter);
							reader.Read(settings.ActiveDirectorySnapshotInformation.Name, _domainName);
							counters[counterIndex] = objectCounter.ObjectsCount;
							Trace.TraceInformation(Resources.NLT_LIC_INIT_SCAN_OBJTYPE_STOP, counter.ObjectType);
						}
						catch (Exception ex)
						{
							Trace.TraceInformation(Resources.NLT_LIC_INIT_SCAN_OBJERR, counter.ObjectType, ex);
						}
					}
				}
			}

			return counters;
		}

		/// <summary>
		/// The MSP archive gets a UserCount and the Exchange Online archive a Mailbox counter; any
		/// other archive id gets an empty list, so nothing is counted.
		/// </summary>
		private IEnumerable<ObjectsCount> CreateDefaultObjectsCount()
		{
			if (_auditArchiveId == Guid.Parse(Constants.MspWorkflowCreadentialsId))
			{
				yield return new UserCount();
			}

			if (_auditArchiveId == Guid.Parse(Constants.ExchangeOnlineCredentialsId))
			{
				yield return new ObjectsCount(ObjectType.Mailbox);
			}
		}

		private IAdObjectCounter GetLicenseCountCollector(string domainName)
		{
			if (_auditArchiveId == Guid.Parse(Constants.MspWorkflowCreadentialsId))
			{
				return new MspLicencedUserCounter(domainName, MspLicenseStorage.ReadFolders(domainName), _settings.AdMspCountingMode);
			}

			if (_auditArchiveId == Guid.Parse(Constants.ExchangeOnlineCredentialsId))
			{
				return new LicensedMailboxCounter(domainName, new DefaultCountObjectFilter());
			}

			return null;
		}

		/// <summary>
		/// True only for a counter not yet counted (Count 0) together with a snapshot that has a
		/// name and a time later than DateTime.MinValue.
		/// </summary>
		private bool IsSnapshotSucceedAndAllowCounting(ObjectsCount counter, SnapshotInformation snapshotInfo)
		{
			if (counter.Count == 0 && !string.IsNullOrEmpty(snapshotInfo.Name) && snapshotInfo.TimeOfSnapshot > DateTime.MinValue)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only User counters that are UserCount instances store per-folder counts; a storage
		/// failure is traced and not rethrown, so the usage count already written stands.
		/// </summary>
		private void UpdateLongTermCount(ObjectsCount counter)
		{
			if (counter.ObjectType != ObjectType.User)
			{
				return;
			}

			var userCounter = counter as UserCount;
			if (userCounter == null)
			{
				return;
			}

			var tempDict = userCounter.FoldersUsersCount;
			try
			{
				Trace.TraceInformation(ResourceStrings.LookupString(2110818806));
				Trace.TraceInformation(Resources.NLT_LIC_COUNT_WRITING_MSPCREDS, tempDict.Count);
				foreach (var key in tempDict.Keys)
				{
					Ellavan.Common.Services.TraceHelper.TraceVerbose(Resources.NLT_LIC_FOLDER_PART_COUNT, key, tempDict[key]);
				}

				MspLicenseStorage.Write(tempDict, _auditArchiveId, _managedObjectId);
				Trace.TraceInformation(Resources.NLT_LIC_COUNT_PASSED_MSPCREDS);
			}
			catch (Exception ex)
			{
				Trace.TraceInformation(Resources.NLT_LIC_COUNT_FAILED_MSPCREDS, ex.ToString());
			}
		}
	}
}

/*
 * Helpers for the AD collection workflow: a settings holder for reporting, two change providers,
 * snapshot comparison and lookup, per-scope process setup, status actions and single-instance
 * control. Changes come either from merged repository file copies or from comparing two snapshot
 * files. In the comparison path, the diff is built, ignored changes are removed, then timestamps
 * taken from the earlier snapshot's file name are applied. Snapshot lookup finds the latest stored
 * snapshot per scope, and IsSnapshotNew compares its time with an earlier map. Scope
 * initialization sets the registry node and the settings before the tracers, which report the
 * registry nodes.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Licensing;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Tracing;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ellavan.ADA.Workflow.Common;

public class ReportingHandlerSettings
{
	public string MailSubject { get; set; }

	public CollectionState State { get; set; }

	public IEnumerable<string> Recipients { get; set; }

	public bool AttachCsv { get; set; }

	public bool CompressCsv { get; set; }

	public bool InitialDataCollection { get; set; }

	public bool IncludeOrigination { get; set; }

	public Guid AuditedSystemId { get; set; }

	public Guid ContainerId { get; set; }

	public string ReportingDisplayName { get; set; }

	public string ContainerName { get; set; }
}
public class RepositoryChangesDataProvider : INativeChangeProvider
{
	private IList<ADChangeElem> _changes;

	/// <summary>
	/// Set even when no files are given, so the merge runs at most once per instance and later
	/// calls reuse the cached result.
	/// </summary>
	private bool _changesLoaded;

	public RepositoryChangesDataProvider(string[] files)
	{
		Files = files;
	}

	private string[] Files { get; }

	public IList<ADChangeElem> GetNativeChanges()
	{
		if (!_changesLoaded)
		{
			Trace.TraceInformation("Merging changes from repository copies: {0}", string.Join(Environment.NewLine, Files));
			// With an empty array nothing is merged and _changes stays null, so every call then
			// returns a fresh empty ADChanges.
			if (Files.Length != 0)
			{
				_changes = ChangesMerger.GetADChangesFromFiles(Files);
			}
			_changesLoaded = true;
		}
		return _changes ?? new ADChanges();
	}
}
public class ScopeProcessInitializer
{
	/// <summary>
	/// Order matters: the registry node for the scope is set up before the settings are initialized
	/// as a Scope collection, and only then are the tracers started.
	/// </summary>
	public static void Initialize(string scopeItemName)
	{
		Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(scopeItemName);
		Singleton<SuperSettings>.Instance.Initialize(scopeItemName, DataCollectionType.Scope);
		InitializeTracers(scopeItemName);
	}

	public static void InitializeAdConnection(Guid containerId, Guid auditSystemId, Guid scopeItemId)
	{
		InitializationManager.InitializeSingletonAdConnectionFactories(containerId, auditSystemId, scopeItemId, true);
	}

	/// <summary>
	/// Any failure while tracing the registry nodes is only logged as a warning, so Initialize
	/// still completes.
	/// </summary>
	private static void InitializeTracers(string scopeItemName)
	{
		Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(scopeItemName);
		try
		{
			Trace.TraceInformation("Initial scopeItemId: {0}", scopeItemName);
			RegistryTracer.TraceRegistryNodes();
		}
		catch (Exception ex)
		{
			Trace.TraceWarning("Cannot initialize tracers: {0}", ex);
		}
	}
}
public class SnapshotChangeProvider : INativeChangeProvider
{
	private readonly INativeChangeProvider _provider;

	/// <summary>
	/// The task's domain name feeds a NativeChangeProvider, wrapped in a caching provider, and
	/// every call is delegated to that wrapper.
	/// </summary>
	public SnapshotChangeProvider(CTaskInfo taskInfo, ISnapshotInfoProvider snapshotInfoProvider, IAdObjectCounter adObjectCounter, ICancellationToken cancellationToken = null)
	{
		_provider = new CachedNativeChangeProvider(new NativeChangeProvider(taskInfo.DomainName, snapshotInfoProvider, adObjectCounter, cancellationToken));
	}

	public IList<ADChangeElem> GetNativeChanges()
	{
		return _provider.GetNativeChanges();
	}
}
public class SnapshotDataProviderHelper
{
	private readonly IAdObjectCounter _adObjectCounter;

	public SnapshotDataProviderHelper(IAdObjectCounter adObjectCounter)
	{
		_adObjectCounter = adObjectCounter;
	}

	/// <summary>
	/// Returns an empty ADChanges unless both snapshot files exist. Otherwise the two files are
	/// diffed with only database-modified properties kept, ignored changes are removed, and the
	/// changes are then timestamped in place.
	/// </summary>
	public IList<ADChangeElem> CompareSnapshots(string domainName, string previousSnapshot, string currentSnapshot, ICancellationToken cancellationToken = null)
	{
		ADChanges aDChanges = null;
		ADChangeBuilder aDChangeBuilder = new ADChangeBuilder(domainName, _adObjectCounter, cancellationToken);
		aDChangeBuilder.PropertiesFilter = new DatabaseModifiedPropertiesFilter();
		AdChangeFilter adChangeFilter = new AdChangeFilter(domainName, cancellationToken);
		if (File.Exists(previousSnapshot) && File.Exists(currentSnapshot))
		{
			aDChanges = aDChangeBuilder.Compare2(previousSnapshot, currentSnapshot);
			adChangeFilter.RemoveIgnoredChanges(aDChanges);
			HandleNewProperties(previousSnapshot, cancellationToken, aDChanges);
			if (_adObjectCounter != null)
			{
				// The count is logged only when a counter was supplied.
				Trace.TraceInformation("We collected and processed {0} AD objects.", new object[1] { _adObjectCounter.ObjectsCount });
			}
		}
		else
		{
			aDChanges = new ADChanges();
		}
		return aDChanges;
	}

	/// <summary>
	/// The timestamp comes from the previous snapshot's file name. If parsing or stamping throws,
	/// the error is logged as a warning and the caller still returns the changes it has.
	/// </summary>
	private void HandleNewProperties(string previousSnapshot, ICancellationToken cancellationToken, ADChanges changes)
	{
		try
		{
			ChangeTimestampStamper changeTimestampStamper = new ChangeTimestampStamper(ADSnaps_Shared_functions.ParseSnapshotDateTime(Path.GetFileName(previousSnapshot)), cancellationToken);
			changeTimestampStamper.ApplyTimestamps(changes);
		}
		catch (Exception message)
		{
			Trace.TraceWarning("Failed to handle dynamic AD properties {0}", message);
		}
	}
}
public class SnapshotRepositoryHelper
{
	/// <summary>
	/// Keyed by scope name, so two items with the same name make ToDictionary throw. The value is
	/// null for a scope that has no stored snapshot.
	/// </summary>
	public static Dictionary<string, SnapshotInformation> GetLastCollectedAdSnapshots(IEnumerable<ScopeCommonSettings> items, AuditArchiveSettings auditArchiveSettings)
	{
		return items.ToDictionary((ScopeCommonSettings e) => e.Name, (ScopeCommonSettings e) => GetLastCollectedAdSnapshot(e, auditArchiveSettings));
	}

	public static SnapshotInformation GetLastCollectedAdSnapshot(ScopeCommonSettings item, AuditArchiveSettings auditArchiveSettings)
	{
		return GetLastCollectedSnapshot(item, auditArchiveSettings, SnapshotType.Ad, ADSnapshot.GetSnapshotFileExt());
	}

	public static SnapshotInformation GetLastCollectedGpSnapshot(ScopeCommonSettings item, AuditArchiveSettings auditArchiveSettings)
	{
		return GetLastCollectedSnapshot(item, auditArchiveSettings, SnapshotType.Gp, ".AuditRes");
	}

	public static Dictionary<string, SnapshotInformation> GetLastCollectedGpSnapshots(IEnumerable<ScopeCommonSettings> items, AuditArchiveSettings auditArchiveSettings)
	{
		return items.ToDictionary((ScopeCommonSettings e) => e.Name, (ScopeCommonSettings e) => GetLastCollectedGpSnapshot(e, auditArchiveSettings));
	}

	/// <summary>
	/// The latest snapshot is the last one listed for the scope's repository base directory, or
	/// null if there is none.
	/// </summary>
	public static SnapshotInformation GetLastCollectedSnapshot(ScopeCommonSettings item, AuditArchiveSettings auditArchiveSettings, SnapshotType snapshotType, string extension)
	{
		return new SnapshotInformationManager(RepositoryFactory.CreateStaRepository(auditArchiveSettings, item.Name, item.Id).BaseDirectory, extension, snapshotType, true).Snapshots.LastOrDefault();
	}

	/// <summary>
	/// True when the domain is missing or its stored entry is null, otherwise only when the times
	/// differ. For example, equal TimeOfSnapshot values give false. currentSnapshot is read only
	/// when a stored entry exists.
	/// </summary>
	public static bool IsSnapshotNew(string domainName, SnapshotInformation currentSnapshot, IDictionary<string, SnapshotInformation> previous)
	{
		if (!previous.TryGetValue(domainName, out var value))
		{
			return true;
		}
		if (value != null)
		{
			return !currentSnapshot.TimeOfSnapshot.Equals(value.TimeOfSnapshot);
		}
		return true;
	}
}
public class StatusActionFactory
{
	/// <summary>
	/// The ResultStatusLogger is built only when the work item runs, so path, domain and provider
	/// are captured now but used later.
	/// </summary>
	public static IWorkItem CreateStatusWorkItem(ILoggerReader loggerReader, string path, string domain, ChangeProviderType provider, ISubtasksStatusLoader subtasksStatusLoader = null, bool treatErrorAsFailed = true)
	{
		return new ActionWorkItem(delegate
		{
			new ResultStatusLogger(path, domain, provider, subtasksStatusLoader, treatErrorAsFailed).LogResultStatus(loggerReader);
		}, null);
	}

	/// <summary>
	/// The description's time is taken when the action runs, in local time, and the status is sent
	/// to the client at path.
	/// </summary>
	public static Action CreateSuccessStatusAction(string path)
	{
		return delegate
		{
			WorkflowComponentExecutionResult workflowComponentExecutionResult = new WorkflowComponentExecutionResult
			{
				Description = $"Component finished successfully at {DateTime.Now}.",
				Status = WorkflowComponentStatus.Success
			};
			new IpcWorkflowResultStatusClient(path).SetStatus(workflowComponentExecutionResult.Status, workflowComponentExecutionResult.Description);
		};
	}
}
public class SummaryContainerHelper
{
	/// <summary>
	/// Three days: the days, hours, minutes, seconds constructor is given 3, 0, 0, 0.
	/// </summary>
	public static readonly TimeSpan Timeout = new TimeSpan(3, 0, 0, 0);

	internal static bool EnsureSingleInstance(SingleInstance instance)
	{
		return EnsureSingleInstance(instance, Timeout, true);
	}

	/// <summary>
	/// Waits up to timeout to become the single instance. On failure it throws TimeoutException
	/// when fail is true and otherwise returns false.
	/// </summary>
	internal static bool EnsureSingleInstance(SingleInstance instance, TimeSpan timeout, bool fail)
	{
		Trace.TraceInformation("Trying to make instance of process '" + instance.InstanceId + "' single instance.");
		bool isSingleInstance = instance.TryMakeSingleInstance(timeout);
		Trace.TraceInformation($"Instance of process [{instance.InstanceId}] has been created - {isSingleInstance}");
		if (isSingleInstance)
		{
			return true;
		}
		if (fail)
		{
			throw new TimeoutException("Process '" + instance.InstanceId + "' is running already.");
		}
		return false;
	}

	public static CollectionState GetCollectionState(WorkflowComponentExecutionResult result)
	{
		return WorkflowStatusConverter.GetCollectionState(result.Status);
	}

	/// <summary>
	/// Only Success, Warning and Error have a logger status; any other value throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static Status GetLoggerStatus(WorkflowComponentStatus workflowStatus)
	{
		return workflowStatus switch
		{
			WorkflowComponentStatus.Success => Status.Success, 
			WorkflowComponentStatus.Warning => Status.Warning, 
			WorkflowComponentStatus.Error => Status.Error, 
			_ => throw new ArgumentOutOfRangeException("workflowStatus", workflowStatus, null), 
		};
	}
}

/*
 * Writes the shared part of a snapshot as files at the locations given by a CommonPath. Tenant,
 * snapshot info and common metrics are single records: each is written once as a CSV file with a
 * header, and a flag makes a second call throw. The other data are streamed instead. Each Get
 * method returns a new disposable consumer tied to one path, with a header row for entity types
 * and no header for plain ids and domain strings. Every public member except Dispose first checks
 * that the writer has not been disposed.
 */
using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.O365.Spa.Sit.Snapshot.Writer.Filter;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer;

/// <summary>
/// Holds no open files itself: the single-record writes open and close their own consumer, and
/// every streaming consumer handed out is owned and disposed by its caller.
/// </summary>
internal class CommonWriter : ICommonWriter, IDisposable
{
	/// <summary>
	/// Supplies one target file path for each kind of record this writer produces.
	/// </summary>
	private readonly CommonPath path;

	private bool disposed;

	/// <summary>
	/// These three flags are raised after the first attempt at each single-record write, whether
	/// that attempt succeeded or threw.
	/// </summary>
	private bool snapshotInfoSet;

	private bool tenantSet;

	private bool commonMetricsSet;

	public CommonWriter(CommonPath path)
	{
		this.path = Throw.IfNullElseReturn(path, "path");
	}

	public void SetTenant(Tenant tenant)
	{
		ThrowIfDisposed();
		ThrowIfTenantSet();
		// The flag is set in finally, so even a write that throws counts as done, and a later call
		// throws InvalidOperationException instead of trying again.
		try
		{
			WriteTenant(tenant);
		}
		finally
		{
			tenantSet = true;
		}
	}

	public void SetCommonMetrics(CommonMetrics commonMetrics)
	{
		ThrowIfDisposed();
		ThrowIfCommonMetricsSet();
		try
		{
			WriteCommonMetrics(commonMetrics);
		}
		finally
		{
			commonMetricsSet = true;
		}
	}

	public void SetSnapshotInfo(SnapshotInfo snapshotInfo)
	{
		ThrowIfDisposed();
		ThrowIfSnapshotInfoSet();
		try
		{
			WriteSnapshotInfo(snapshotInfo);
		}
		finally
		{
			snapshotInfoSet = true;
		}
	}

	public IDisposableConsumer<Level> GetLevelsConsumer()
	{
		ThrowIfDisposed();
		// The consumer that writes the Level CSV is wrapped in LevelDistinctFilter, so callers put
		// levels through that filter rather than straight into the file.
		return new LevelDistinctFilter(Helper.GetDisposableConsumerWithHeader<Level>(path.Level, Level.ConvertToCsv, Level.Header));
	}

	public IDisposableConsumer<Principal> GetPrincipalConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<Principal>(path.Principal, Principal.ConvertToCsv, Principal.Header);
	}

	public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<PrincipalMembership>(path.PrincipalMembership, PrincipalMembership.ConvertToCsv, PrincipalMembership.Header);
	}

	public IDisposableConsumer<int> GetPrincipalsCanShareUsersConsumer()
	{
		ThrowIfDisposed();
		string principalCanShareUsers = path.PrincipalCanShareUsers;
		// Principal ids are written without a header, each as its int.ToString text; for example,
		// 42 becomes "42".
		Func<int, string> func = (int value) => value.ToString();
		return Helper.GetDisposableConsumer(principalCanShareUsers, func);
	}

	public IDisposableConsumer<int> GetPrincipalsCanShareUsersAndAnonymousConsumer()
	{
		ThrowIfDisposed();
		string principalCanShareUsersAndAnonymous = path.PrincipalCanShareUsersAndAnonymous;
		Func<int, string> func = (int value) => value.ToString();
		return Helper.GetDisposableConsumer(principalCanShareUsersAndAnonymous, func);
	}

	public IDisposableConsumer<string> GetSharingDomainAllowListConsumer()
	{
		ThrowIfDisposed();
		string sharingDomainAllowList = path.SharingDomainAllowList;
		// Domain strings pass through unchanged and, unlike the entity files, get no header row.
		Func<string, string> func = (string id) => id;
		return Helper.GetDisposableConsumer(sharingDomainAllowList, func);
	}

	public IDisposableConsumer<string> GetSharingDomainBlockListConsumer()
	{
		ThrowIfDisposed();
		string sharingDomainBlockList = path.SharingDomainBlockList;
		Func<string, string> func = (string id) => id;
		return Helper.GetDisposableConsumer(sharingDomainBlockList, func);
	}

	public IDisposableConsumer<SiteCollection> GetSiteCollecionConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<SiteCollection>(path.SiteCollection, SiteCollection.ConvertToCsv, SiteCollection.Header);
	}

	public IDisposableConsumer<SnapshotProcessorInfo> GetUsedProcessorsConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<SnapshotProcessorInfo>(path.UsedProcessors, SnapshotProcessorInfo.ConvertToCsv, SnapshotProcessorInfo.Header);
	}

	public IDisposableConsumer<PrincipalToSourceRelation> GetPrincipalToSourceRelationConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<PrincipalToSourceRelation>(path.PrincipalToSourceRelations, PrincipalToSourceRelation.ConvertToCsv, PrincipalToSourceRelation.Header);
	}

	public IDisposableConsumer<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSourceConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<WindowsActiveDirectoryPrincipalSource>(path.WindowsActiveDirectoryPrincipalSources, WindowsActiveDirectoryPrincipalSource.ConvertToCsv, WindowsActiveDirectoryPrincipalSource.Header);
	}

	public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
	{
		ThrowIfDisposed();
		return Helper.GetDisposableConsumerWithHeader<TransitPrincipal>(path.TransitPrincipal, TransitPrincipal.ConvertToCsv, TransitPrincipal.Header);
	}

	/// <summary>
	/// Only marks the writer unusable: consumers already handed out stay open, and calls to them
	/// still work until their callers dispose them.
	/// </summary>
	public void Dispose()
	{
		disposed = true;
	}

	/// <summary>
	/// Opens a consumer that writes a header, puts the one record and disposes the consumer
	/// straight away, so the file is complete when the method returns. WriteSnapshotInfo and
	/// WriteCommonMetrics follow the same pattern for their files.
	/// </summary>
	private void WriteTenant(Tenant tenant)
	{
		using (IDisposableConsumer<Tenant> disposableConsumerWithHeader = Helper.GetDisposableConsumerWithHeader<Tenant>(path.Tenant, Tenant.ConvertToCsv, Tenant.Header))
		{
			disposableConsumerWithHeader.Put(tenant);
		}
	}

	private void WriteSnapshotInfo(SnapshotInfo snapshotInfo)
	{
		using (IDisposableConsumer<SnapshotInfo> disposableConsumerWithHeader = Helper.GetDisposableConsumerWithHeader<SnapshotInfo>(path.SnapshotInfo, SnapshotInfo.ConvertToCsv, SnapshotInfo.Header))
		{
			disposableConsumerWithHeader.Put(snapshotInfo);
		}
	}

	private void WriteCommonMetrics(CommonMetrics commonMetrics)
	{
		using (IDisposableConsumer<CommonMetrics> disposableConsumerWithHeader = Helper.GetDisposableConsumerWithHeader<CommonMetrics>(path.CommonMetric, CommonMetrics.ConvertToCsv, CommonMetrics.Header))
		{
			disposableConsumerWithHeader.Put(commonMetrics);
		}
	}

	private void ThrowIfDisposed()
	{
		if (disposed)
		{
			// No object name is passed to the exception.
			throw new ObjectDisposedException(null);
		}
	}

	/// <summary>
	/// Each of these three checks guards one single-record file, and its message names that record.
	/// </summary>
	private void ThrowIfTenantSet()
	{
		if (tenantSet)
		{
			throw new InvalidOperationException("Tenant was set.");
		}
	}

	private void ThrowIfSnapshotInfoSet()
	{
		if (snapshotInfoSet)
		{
			throw new InvalidOperationException("SnapshotInfo was set");
		}
	}

	private void ThrowIfCommonMetricsSet()
	{
		if (commonMetricsSet)
		{
			throw new InvalidOperationException("CommonMetrics was set");
		}
	}
}

using System;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common.Consumer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer;

internal partial class CommonWriterArchiveOnRootObjectDispose : ICommonWriter, IDisposable
{
	/// <summary>
	/// Decorates another writer but hands each file's path to the archive callback before asking
	/// the inner writer to write it.
	/// </summary>
	private readonly ICommonWriter writer;

	private readonly CommonPath path;

	private readonly Action<string> copyFileToArchive;

	private bool disposed;

	public CommonWriterArchiveOnRootObjectDispose(ICommonWriter writer, CommonPath path, Action<string> copyFileToArchive)
	{
		this.writer = writer ?? throw new ArgumentNullException("writer");
		this.path = path ?? throw new ArgumentNullException("path");
		this.copyFileToArchive = copyFileToArchive ?? throw new ArgumentNullException("copyFileToArchive");
	}

	public void SetTenant(Tenant tenant)
	{
		ThrowIfDisposed();
		this.CopyToArchiveAndWrite(writer.SetTenant, tenant, path.Tenant);
	}

	public void SetSnapshotInfo(SnapshotInfo snapshotInfo)
	{
		ThrowIfDisposed();
		this.CopyToArchiveAndWrite(writer.SetSnapshotInfo, snapshotInfo, path.SnapshotInfo);
	}

	public void SetCommonMetrics(CommonMetrics commonMetrics)
	{
		ThrowIfDisposed();
		this.CopyToArchiveAndWrite(writer.SetCommonMetrics, commonMetrics, path.CommonMetric);
	}

	public void Dispose()
	{
		// Only this wrapper is marked disposed; the inner writer is left to its owner.
		disposed = true;
	}

	/// <summary>
	/// The copy runs first; if it throws, the inner writer is never called and its set-once flag
	/// stays clear, so the call may be retried.
	/// </summary>
	private void CopyToArchiveAndWrite<T>(Action<T> function, T value, string path)
	{
		copyFileToArchive(path);
		function(value);
	}

	/// <summary>
	/// The path is handed over before the consumer is created; the snapshot writer's callback only
	/// records it, and the file is copied into the archive when that writer is disposed.
	/// </summary>
	private IDisposableConsumer<T> CopyToArchiveAndGet<T>(Func<IDisposableConsumer<T>> function, string path)
	{
		copyFileToArchive(path);
		return function();
	}

	private void ThrowIfDisposed()
	{
		if (disposed)
		{
			throw new ObjectDisposedException(null);
		}
	}
}

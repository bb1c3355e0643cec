/*
 * Wraps another common writer so that each single-record file is copied into a zip archive once it
 * has been written. The inner writer writes and closes the file first. The helper then copies it
 * from its path, using the shared archive stream, lock policy and root folder.
 */
using System;
using Ellavan.Common.Compression;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Sit.Snapshot.Writer;

namespace Ellavan.O365.Spa.Sit.Snapshot.Writer;

internal partial class CommonWriterArchive : ICommonWriter, IDisposable
{
	private readonly ICommonWriter writer;

	private readonly CommonPath path;

	private readonly ZipArchiveStream zipArchiveStream;

	private readonly ILockPolicy lockPolicy;

	private readonly string rootFolder;

	public CommonWriterArchive(ICommonWriter writer, CommonPath path, ZipArchiveStream zipArchiveStream, ILockPolicy lockPolicy, string rootFolder)
	{
		this.writer = Throw.IfNullElseReturn(writer, "writer");
		this.path = Throw.IfNullElseReturn(path, "path");
		this.zipArchiveStream = Throw.IfNullElseReturn(zipArchiveStream, "zipArchiveStream");
		this.lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
		// The root folder must also be non-empty, while the other arguments only have to be
		// non-null.
		this.rootFolder = Throw.IfNullOrEmptyElseReturn(rootFolder, "rootFolder");
	}

	public void SetTenant(Tenant tenant)
	{
		this.WriteAndCopyToArchive(writer.SetTenant, tenant, path.Tenant);
	}

	public void SetSnapshotInfo(SnapshotInfo snapshotInfo)
	{
		this.WriteAndCopyToArchive(writer.SetSnapshotInfo, snapshotInfo, path.SnapshotInfo);
	}

	public void SetCommonMetrics(CommonMetrics commonMetrics)
	{
		this.WriteAndCopyToArchive(writer.SetCommonMetrics, commonMetrics, path.CommonMetric);
	}

	/// <summary>
	/// Disposes only the inner writer; the archive stream is left open for whoever owns it.
	/// </summary>
	public void Dispose()
	{
		writer.Dispose();
	}

	private void WriteAndCopyToArchive<T>(Action<T> function, T value, string path)
	{
		// The write comes first because the file at path is complete only after the inner writer
		// returns. If the write throws, nothing is copied.
		function(value);
		Helper.CopyFileToArchive(path, zipArchiveStream, lockPolicy, rootFolder);
	}

	/// <summary>
	/// Wraps a streaming consumer with the same archive stream, lock policy and root folder that
	/// the single-record copies use.
	/// </summary>
	private IDisposableConsumer<T> DecorateArchive<T>(IDisposableConsumer<T> consumer, string path)
	{
		return Helper.DecorateArchive(consumer, path, zipArchiveStream, lockPolicy, rootFolder);
	}
}

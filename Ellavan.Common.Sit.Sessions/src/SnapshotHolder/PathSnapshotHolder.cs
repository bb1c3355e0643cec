/*
 * Stores one snapshot as a file, writing it first to a separate temporary path. CreateRawWriter
 * clears any stale temporary file, creates the parent directory if needed and opens the temporary
 * file. MarkAsFullyWritten then moves that file onto the final path, so IsFullyWritten only has to
 * check whether the final file exists. Readers and typed accessors require the final file, and
 * Delete removes both files. Typed readers and writers come from two static policy binders shared
 * by every instance.
 */
using System;
using System.IO;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationPolicyBinder;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.Sessions.SnapshotHolder
{
	internal class PathSnapshotHolder : ISnapshotHolder
	{
		/// <summary>
		/// Static, so every holder resolves reader and writer types through the same two binders.
		/// </summary>
		private static readonly ICreationPolicyBinder readerCreationPolicy = new CreationPolicyBinderMap();
		private static readonly ICreationPolicyBinder writerCreationPolicy = new CreationPolicyBinderMap();

		private readonly string path;
		private readonly string temporaryPath;
		private readonly IFileOperators fileOperators;
		private readonly ILockPolicy<string> directoryLockPolicy;

		public PathSnapshotHolder(string path, IFileOperators fileOperators, ILockPolicy<string> directoryLockPolicy)
		{
			this.path = Throw.IfNullOrEmptyElseReturn(path, ResourceStrings.bb(16257936));
			this.fileOperators = Throw.IfNullElseReturn<IFileOperators>(fileOperators, ResourceStrings.bb(16257949));
			this.directoryLockPolicy = Throw.IfNullElseReturn<ILockPolicy<string>>(directoryLockPolicy, ResourceStrings.bb(16257991));
			// The file is written here first and moved onto path only when complete, so a
			// half-written snapshot never appears at path.
			temporaryPath = path + ResourceStrings.bb(16258964);
		}

		public static ICreationPolicyBinder ReaderCreationPolicy
		{
			get { return readerCreationPolicy; }
		}

		public static ICreationPolicyBinder WriterCreationPolicy
		{
			get { return writerCreationPolicy; }
		}

		public bool IsFullyWritten()
		{
			return fileOperators.File.Exists(path);
		}

		public void MarkAsFullyWritten()
		{
			// Refuses to replace an existing final file, then requires the temporary file left by
			// CreateRawWriter before moving it.
			ThrowIfFullyWritten();
			ThrowIfTemporaryFileNotFound();
			fileOperators.File.Move(temporaryPath, path);
		}

		public Stream CreateRawReader()
		{
			ThrowIfNotFullyWritten();
			return fileOperators.File.OpenRead(path);
		}

		public Stream CreateRawWriter()
		{
			ThrowIfFullyWritten();
			// A temporary file left by an earlier unfinished write is removed before a new one is
			// opened.
			DeleteTemporaryFileIfExists();
			EnsureDirectoryExists();
			return fileOperators.File.OpenWrite(temporaryPath);
		}

		public TReader GetReader<TReader>()
		{
			ThrowIfNotFullyWritten();
			return ReaderCreationPolicy.GetCreationPolicy<TReader>().Create(new object[] { path });
		}

		public TWriter GetWriter<TWriter>()
		{
			ThrowIfNotFullyWritten();
			return WriterCreationPolicy.GetCreationPolicy<TWriter>().Create(new object[] { path });
		}

		/// <summary>
		/// Removes both the final and the temporary file; absent files are skipped, so a second
		/// call does nothing.
		/// </summary>
		internal void Delete()
		{
			DeleteFileIfExists();
			DeleteTemporaryFileIfExists();
		}

		private void ThrowIfNotFullyWritten()
		{
			if (!fileOperators.File.Exists(path))
				throw new FileNotFoundException(ResourceStrings.bb(16258976) + path + ResourceStrings.bb(16259061));
		}

		private void ThrowIfFullyWritten()
		{
			if (fileOperators.File.Exists(path))
				throw new InvalidOperationException(ResourceStrings.bb(16259068) + path + ResourceStrings.bb(16258883));
		}

		private void DeleteFileIfExists()
		{
			if (fileOperators.File.Exists(path))
				fileOperators.File.Delete(path);
		}

		private void ThrowIfTemporaryFileNotFound()
		{
			if (!fileOperators.File.Exists(temporaryPath))
				throw new FileNotFoundException(ResourceStrings.bb(16258907) + temporaryPath + ResourceStrings.bb(16258693));
		}

		private void DeleteTemporaryFileIfExists()
		{
			if (fileOperators.File.Exists(temporaryPath))
				fileOperators.File.Delete(temporaryPath);
		}

		private void EnsureDirectoryExists()
		{
			string directory = fileOperators.Path.GetDirectoryName(path);
			if (!fileOperators.Directory.Exists(directory))
			{
				// Double-checked: the outer test skips locking when the directory already exists,
				// and the inner one catches a directory created by another holder while this one
				// waited for the per-directory lock.
				using (new AutoLock<string>(directoryLockPolicy, directory))
				{
					if (!fileOperators.Directory.Exists(directory))
						fileOperators.Directory.CreateDirectory(directory);
				}
			}
		}
	}
}

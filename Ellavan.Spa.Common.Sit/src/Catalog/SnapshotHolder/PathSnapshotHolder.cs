/*
 * Stores one snapshot at a file path, written through a sibling temporary file and published by
 * moving that file into place. CreateRawWriter opens the temporary file, and MarkAsFullyWritten
 * renames it to the final path. From then on IsFullyWritten is true and the readers open the final
 * file. Whether the final file exists is the only state, and Delete removes both files.
 */
using System;
using System.IO;

namespace Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder
{
	internal class PathSnapshotHolder : ISnapshotHolder
	{
		private readonly string pathToFile;
		private readonly string pathToTempFile;
		private readonly IContextLockPolicy<string> lockPolicy;

		private static readonly ICreationPolicyBinder rcPolicy =
			new CreationPolicyBinderMap();

		private static readonly ICreationPolicyBinder wcPolicy =
			new CreationPolicyBinderMap();

		public PathSnapshotHolder ( string pathToFile, IContextLockPolicy<string> lockPolicy )
		{
			this.pathToFile = Throw.IfNullOrEmptyElseReturn( pathToFile, nameof(pathToFile) );
			this.lockPolicy = Throw.IfNullElseReturn( lockPolicy, nameof(lockPolicy) );
			// For example "data/s.snap" is written first as "data/s.snap.tmp".
			this.pathToTempFile = pathToFile + ".tmp";
		}

		public bool IsFullyWritten ()
		{
			return File.Exists( this.pathToFile );
		}

		public void MarkAsFullyWritten ()
		{
			SnapshotIsNotWritten();
			TempFileExists();
			File.Move( this.pathToTempFile, this.pathToFile );
		}

		public Stream CreateRawReader ()
		{
			SnapshotIsWritten();
			return File.OpenRead( this.pathToFile );
		}

		public Stream CreateRawWriter ()
		{
			SnapshotIsNotWritten();
			// A leftover temporary file is removed first because File.OpenWrite does not truncate,
			// so bytes from a longer earlier attempt would otherwise remain at its end.
			DeleteTempFile();
			EnsureIntermediateDirExists();
			return File.OpenWrite( this.pathToTempFile );
		}

		public TReader GetReader<TReader> ()
		{
			SnapshotIsWritten();
			// The policy bound for TReader is cast to one taking an object array and given a
			// one-element array holding the final path; a policy of another shape fails the cast.
			return ((IContextCreationPolicy<TReader, object[]>)ReaderCreationPolicy.GetCreationPolicy<TReader>()).Create( new object[] { this.pathToFile } );
		}

		public TWriter GetWriter<TWriter> ()
		{
			SnapshotIsWritten();
			return ((IContextCreationPolicy<TWriter, object[]>)WriterCreationPolicy.GetCreationPolicy<TWriter>()).Create( new object[] { this.pathToFile } );
		}

		internal void Delete ()
		{
			DeleteExisting();
			DeleteTempFile();
		}

		private void SnapshotIsWritten ()
		{
			if (!File.Exists( this.pathToFile ))
				throw new FileNotFoundException( "Snapshot is not written: " + this.pathToFile );
		}

		private void SnapshotIsNotWritten ()
		{
			if (File.Exists( this.pathToFile ))
				throw new InvalidOperationException( "Snapshot is already written: " + this.pathToFile );
		}

		private void DeleteExisting ()
		{
			if (File.Exists( this.pathToFile ))
				File.Delete( this.pathToFile );
		}

		private void TempFileExists ()
		{
			if (!File.Exists( this.pathToTempFile ))
				throw new FileNotFoundException( "Temporary file is not exists: " + this.pathToTempFile );
		}

		private void DeleteTempFile ()
		{
			if (File.Exists( this.pathToTempFile ))
				File.Delete( this.pathToTempFile );
		}

		private void EnsureIntermediateDirExists ()
		{
			string directoryName = Path.GetDirectoryName( this.pathToFile );

			// An existing directory returns without locking. Otherwise the lock, keyed by the
			// directory name, and the second check keep concurrent writers from racing to create
			// it.
			if (Directory.Exists( directoryName ))
				return;

			using (new AutoContextLock<string>( this.lockPolicy, directoryName ))
			{
				if (!Directory.Exists( directoryName ))
					Directory.CreateDirectory( directoryName );
			}
		}

		public static ICreationPolicyBinder ReaderCreationPolicy => rcPolicy;

		public static ICreationPolicyBinder WriterCreationPolicy => wcPolicy;
	}
}

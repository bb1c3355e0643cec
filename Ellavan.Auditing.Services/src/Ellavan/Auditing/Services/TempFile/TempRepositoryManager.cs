namespace Ellavan.Auditing.Services.TempFile
{
	using System.IO;
	using Ellavan.Common.Services.IO;

	/// <remarks> For testability purpose has been made instance. </remarks>
	public class TempRepositoryManager
	{
		public TempRepositoryManager(string shortTermArchivePath, string id, bool createDirectoryIfNotExists = true)
		{
			this.shortTermArchivePath = shortTermArchivePath;
			this.id = id;
			this.createDirectoryIfNotExists = createDirectoryIfNotExists;
		}

		private string GetCurrentSnapshotDataScopeDirectory()
		{
			// Layout is archive root, snapshots root dir, then this id, so each id gets its own
			// scope directory.
			return Path.Combine(this.GetShortTermArchivePath(), ShortTermArchiveNames.SnapshotsRootDirName, this.id);
		}

		/// <summary>
		/// Gets full name of current snapshot item directory according to watcher id (in ItemState).
		/// </summary>
		/// <remarks> It will return empty string if no current watcher id in ItemState. </remarks>
		public string GetCurrentSnapshotDataScopeDirectoryPath()
		{
			// Each call builds the path again and, when enabled, makes sure the directory exists
			// before returning it.
			var scopeDirectory = Path.Combine(this.GetCurrentSnapshotDataScopeDirectory(), ShortTermArchiveNames.CurrentSnapshotDirName);

			// With the flag off the path may not exist yet, so callers must not assume the
			// directory is there.
			if (this.createDirectoryIfNotExists)
				FileHelper.CreateDirectoryIfNotExists(scopeDirectory);
			return scopeDirectory;
		}

		private string GetShortTermArchivePath()
		{
			return this.shortTermArchivePath;
		}

		private readonly string shortTermArchivePath;
		private readonly string id;
		private readonly bool createDirectoryIfNotExists;
	}
}

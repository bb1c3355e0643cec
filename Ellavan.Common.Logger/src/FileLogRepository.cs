/*
 * Stores log messages as append-mode UTF-8 files in one directory, one file per category taken
 * from a trace source's name, and rolls them into timestamped zip archives. The open writers are
 * kept in a dictionary that LoadFiles re-syncs with the disk under operationsLock. The archive map
 * of dated zip paths is rebuilt by LoadArchive under archiveLock. Backup runs Flush, Archivate and
 * RemoveCompressedFolders in that order: writers are closed and their files moved into a staging
 * folder, each staging folder is zipped and renamed, then matching folders are deleted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Ellavan.Common.Compression;
using Ellavan.Common.Logger.ObjectModel;
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;

/// <summary>
/// A repository whose current state is the total byte size of the active log files and whose
/// archive state is the number of dated archives.
/// </summary>
internal sealed class FileLogRepository : IRepository<long, int>, IDisposable
{
	/// <summary>
	/// Source names are tested against and split on these characters before they become part of a
	/// file name.
	/// </summary>
	private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

	private readonly string storageName;
	private readonly string storagePath;
	private readonly HeaderOptions headerOptions;
	private bool disposed;
	private readonly object operationsLock = new object();
	private readonly object archiveLock = new object();
	/// <summary>
	/// Open writers keyed by category; the empty-string key stands for the file named after
	/// storageName alone.
	/// </summary>
	private readonly Dictionary<string, StreamWriter> writers = new Dictionary<string, StreamWriter>();
	/// <summary>
	/// Archive zip paths keyed by the timestamp parsed from their names; every LoadArchive call
	/// clears and refills it.
	/// </summary>
	private readonly Dictionary<DateTime, string> archive = new Dictionary<DateTime, string>();
	/// <summary>
	/// Maps a category whose own file could not be written to the numbered fallback category that
	/// took its messages, so later writes go straight to the fallback.
	/// </summary>
	private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();

	public FileLogRepository(string storageName, string storagePath, HeaderOptions headerOptions)
	{
		if (string.IsNullOrEmpty(storageName))
			throw new ArgumentNullException(ResourceStringCache.GetString(-1205225237));

		if (string.IsNullOrEmpty(storagePath))
			throw new ArgumentNullException(ResourceStringCache.GetString(-1205225244));

		if (headerOptions == null)
			throw new ArgumentNullException(ResourceStringCache.GetString(-1205225263));

		this.storageName = storageName;
		this.storagePath = storagePath;
		this.headerOptions = headerOptions;

		if (!Directory.Exists(this.storagePath))
			Directory.CreateDirectory(this.storagePath);

		// Loading existing files first lets the header conditions below tell whether the storage
		// already had files (writers.Count > 0) or was empty.
		this.LoadFiles();
		this.LoadArchive();

		// Open writes a header when existing files were found; Create writes one when none were,
		// in which case this write creates the file for the source's category.
		if (FlagHelper.HasFlag(headerOptions.Conditions, HeaderConditions.Open)
			&& this.writers.Count > 0)
			this.Write(headerOptions.Source, headerOptions.HeaderMessageProvider?.GetHeaderMessage());
		if (FlagHelper.HasFlag(headerOptions.Conditions, HeaderConditions.Create)
			&& this.writers.Count == 0)
			this.Write(headerOptions.Source, headerOptions.HeaderMessageProvider?.GetHeaderMessage());
	}

	/// <summary>
	/// LoadFiles runs first, so files added or removed on disk since the last scan are counted or
	/// dropped before the lengths of all files with open writers are summed.
	/// </summary>
	public long CurrentState
	{
		get
		{
			long currentSize = 0;

			lock (this.operationsLock)
			{
				this.LoadFiles();

				foreach (string category in this.writers.Keys)
				{
					var categoryFileInfo = new FileInfo(this.GetFileName(category));
					currentSize += categoryFileInfo.Length;
				}
			}

			return currentSize;
		}
	}

	/// <summary>
	/// Rescans the directory first; only zips whose names parse to a date are counted.
	/// </summary>
	public int ArchiveState
	{
		get
		{
			lock (this.archiveLock)
			{
				this.LoadArchive();
				return this.archive.Count;
			}
		}
	}

	/// <summary>
	/// Each step swallows its own exceptions, so a failure in Flush still lets earlier staging
	/// folders be zipped and folders be removed.
	/// </summary>
	public void Backup()
	{
		this.HideExceptions(this.Flush);
		this.HideExceptions(this.Archivate);
		this.HideExceptions(this.RemoveCompressedFolders);
	}

	/// <summary>
	/// Deletes the oldest archives until at most maxFilesInArchive remain; for example, 7 archives
	/// with a limit of 5 give maxRemoveIndex 2, so the two earliest dates go. A failed delete still
	/// drops the entry from the map, but the next LoadArchive finds the file again.
	/// </summary>
	public void Retention(int maxFilesInArchive)
	{
		try
		{
			lock (this.archiveLock)
			{
				this.LoadArchive();

				if (this.archive.Count <= maxFilesInArchive)
					return;

				var dates = new List<DateTime>(this.archive.Keys);
				// An ascending sort puts the oldest archive dates first.
				dates.Sort();

				for (int i = 0, maxRemoveIndex = this.archive.Count - maxFilesInArchive; i < maxRemoveIndex; i++)
				{
					DateTime date = dates[i];

					try
					{
						if (File.Exists(this.archive[date]))
							File.Delete(this.archive[date]);
					}
					catch (Exception)
					{ }

					this.archive.Remove(date);
				}
			}
		}
		catch (Exception)
		{ }
	}

	public void Write(TraceSourceId source, string message)
	{
		this.WriteToCategory(this.GetCategory(source), message);
	}

	public void Dispose()
	{
		this.DisposeCore(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Closes every active writer and moves its file into a new staging folder built from
	/// storageName, the UTC time and a suffix; Archivate later zips that folder.
	/// </summary>
	private void Flush()
	{
		lock (this.operationsLock)
		{
			this.LoadFiles();

			DateTime utcNow = DateTime.UtcNow;
			string zipPath = Path.Combine(
				this.storagePath,
				this.storageName + ResourceStringCache.GetString(-1205225296) + utcNow.ToUniversalTime().ToString(ResourceStringCache.GetString(-1205225304), CultureInfo.InvariantCulture) + ResourceStringCache.GetString(-1205225326));
			Directory.CreateDirectory(zipPath);

			// Tracks the writers not yet disposed, so that if a move throws, the finally block
			// still closes the rest before the dictionary is cleared.
			var unprocessedWriters = new HashSet<string>(this.writers.Keys);
			try
			{
				foreach (KeyValuePair<string, StreamWriter> item in this.writers)
				{
					string fileName = this.GetFileName(item.Key);
					string fileNameOnly = Path.GetFileName(fileName);
					string zipFilePath = Path.Combine(zipPath, fileNameOnly);

					// The writer is disposed before File.Move so that its open handle does not
					// hold the file during the move.
					item.Value.Dispose();
					unprocessedWriters.Remove(item.Key);
					File.Move(fileName, zipFilePath);
				}
			}
			finally
			{
				foreach (string category in unprocessedWriters)
					try
					{
						this.writers[category].Dispose();
					}
					catch (Exception)
					{ }

				// After clearing, the next write opens a fresh file at the original path.
				this.writers.Clear();
			}
		}
	}

	/// <summary>
	/// Zips each staging folder that matches the name pattern; a failure on one folder does not
	/// stop the others.
	/// </summary>
	private void Archivate()
	{
		lock (this.archiveLock)
		{
			foreach (string folderPath in Directory.EnumerateDirectories(this.storagePath, this.storageName + ResourceStringCache.GetString(-1205225270)))
				this.HideExceptions(() => this.Compress(folderPath));
		}
	}

	private void RemoveCompressedFolders()
	{
		foreach (string folderPath in Directory.EnumerateDirectories(this.storagePath, this.storageName + ResourceStringCache.GetString(-1205225273)))
			this.HideExceptions(() => Directory.Delete(folderPath, true));
	}

	/// <summary>
	/// Only folders ending with the suffix that Flush appends are zipped. The folder path without
	/// its last two characters is the base for both the zip name and the renamed folder. The rename
	/// happens only after the zip stream is closed, so a failure leaves the folder for the next
	/// Archivate.
	/// </summary>
	private void Compress(string folderPath)
	{
		if (!Directory.Exists(folderPath))
			return;

		if (!folderPath.EndsWith(ResourceStringCache.GetString(-1205225326)))
			return;

		string folderInfinalName = folderPath.Substring(0, folderPath.Length - 2);
		string zipFilePath = folderInfinalName + ResourceStringCache.GetString(-1205225331);

		// An earlier zip with the same name is replaced rather than added to.
		if (File.Exists(zipFilePath))
			File.Delete(zipFilePath);

		using (var zipStream = new ZipArchiveStream(zipFilePath, CompressionMode.Compress, true))
		{
			foreach (string filePath in Directory.GetFiles(folderPath))
			{
				var fileInfo = new FileInfo(filePath);
				var fileEntry = new ZipArchiveEntry(fileInfo.Name, false)
				{
					ModifiedTime = fileInfo.LastWriteTime,
					UnCompressedSize = fileInfo.Length
				};
				zipStream.PutNextEntry(fileEntry);

				var arr = new byte[4096];
				using (FileStream inputFileStream = File.OpenRead(filePath))
				{
					ZipStreamUtils.Copy(inputFileStream, zipStream, arr);
				}
			}
		}

		Directory.Move(folderPath, folderInfinalName + ResourceStringCache.GetString(-1205225338));
	}

	/// <summary>
	/// Only the first call closes writers; with disposing false, only the flag is set.
	/// </summary>
	private void DisposeCore(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				lock (this.operationsLock)
				{
					foreach (var item in this.writers)
						try
						{
							item.Value.Dispose();
						}
						catch
						{ }
				}
			}

			this.disposed = true;
		}
	}

	/// <summary>
	/// A null or empty name gives the default category, and a name with no invalid characters is
	/// used unchanged. Any other name is split on the invalid characters, empty pieces are dropped,
	/// and the rest are joined with the separator. For example, a name with two invalid characters
	/// in a row yields two pieces, not three.
	/// </summary>
	private string GetCategory(TraceSourceId source)
	{
		string name = source.Name;

		if (string.IsNullOrEmpty(name))
			return string.Empty;

		if (name.IndexOfAny(InvalidFileNameChars) == -1)
			return name;

		return string.Join(ResourceStringCache.GetString(-1205225296), name.Split(InvalidFileNameChars, StringSplitOptions.RemoveEmptyEntries));
	}

	/// <summary>
	/// Writes to the category's file, or to its alias if it has one. operationsLock is re-entered
	/// when EnsureWriter writes a header through this method, which a C# lock allows on the same
	/// thread.
	/// </summary>
	private void WriteToCategory(string category, string message)
	{
		lock (this.operationsLock)
		{
			if (this.aliases.ContainsKey(category))
			{
				string alias = this.aliases[category];
				this.EnsureWriter(alias, false);
				this.writers[alias].Write(message);
				return;
			}

			bool written = false;
			string fileCategory = category;
			int index = -1;
			// Loops until a write succeeds; the first failure moves to index 0, then 1 and so on,
			// and it stops once a name whose file did not exist before the attempt also fails.
			do
			{
				// This is checked before opening, because opening in append mode creates the file
				// and would hide whether it existed.
				bool existed = File.Exists(this.GetFileName(fileCategory));
				try
				{
					// index >= 0 marks a fallback attempt, which EnsureWriter treats as a new file
					// when it decides whether to write a header.
					this.EnsureWriter(fileCategory, index >= 0);
					this.writers[fileCategory].Write(message);
					written = true;

					if (!string.Equals(fileCategory, category))
						this.aliases.Add(category, fileCategory);
				}
				catch (Exception)
				{
					if (!existed)
						break;

					index++;
					fileCategory = string.Format(ResourceStringCache.GetString(-1205225359), category, index);
				}
			}
			while (!written);
		}
	}

	/// <summary>
	/// The writer is added to the dictionary before the header write, so the recursive
	/// WriteToCategory call finds it and does not open the file again.
	/// </summary>
	private void EnsureWriter(string category, bool isNewFile)
	{
		if (this.writers.ContainsKey(category))
			return;

		string fileName = this.GetFileName(category);
		bool created = isNewFile || !File.Exists(fileName);
		this.writers.Add(category, this.OpenWriter(fileName));

		if (created && FlagHelper.HasFlag(this.headerOptions.Conditions, HeaderConditions.CreateObject))
			this.WriteToCategory(category, this.headerOptions.HeaderMessageProvider?.GetHeaderMessage());
	}

	/// <summary>
	/// Appends in UTF-8 and flushes after each write, so text reaches the file stream without a
	/// separate flush.
	/// </summary>
	private StreamWriter OpenWriter(string filePath)
	{
		var writer = new StreamWriter(filePath, true, Encoding.UTF8);
		writer.AutoFlush = true;
		return writer;
	}

	/// <summary>
	/// Returns false instead of throwing, so LoadFiles skips a file it cannot open.
	/// </summary>
	private bool TryOpenWriter(string filePath, out StreamWriter writer)
	{
		try
		{
			writer = this.OpenWriter(filePath);
			return true;
		}
		catch (Exception)
		{
			writer = null;
			return false;
		}
	}

	/// <summary>
	/// An empty category gives the file named after storageName alone; otherwise storageName, a
	/// separator and the category form the name, always under storagePath.
	/// </summary>
	private string GetFileName(string category)
	{
		string fileName;
		if (string.IsNullOrEmpty(category))
			fileName = this.storageName + ResourceStringCache.GetString(-1205225362);
		else
			fileName = this.storageName + ResourceStringCache.GetString(-1205225296) + category + ResourceStringCache.GetString(-1205225362);

		return Path.Combine(this.storagePath, fileName);
	}

	/// <summary>
	/// Re-syncs writers with the files on disk. Files matching the two name patterns are collected,
	/// and names matching the regex are skipped. Each remaining name becomes a category. New
	/// categories get a writer, and writers whose file is gone are disposed and removed.
	/// </summary>
	private void LoadFiles()
	{
		var filesPath = new List<string>();
		filesPath.AddRange(Directory.GetFiles(this.storagePath, this.storageName + ResourceStringCache.GetString(-1205225381), SearchOption.TopDirectoryOnly));
		filesPath.AddRange(Directory.GetFiles(this.storagePath, this.storageName + ResourceStringCache.GetString(-1205225362), SearchOption.TopDirectoryOnly));
		var groups = new Dictionary<string, string>();

		string filePath;
		string fileShortName;
		string category;
		foreach (string item in filesPath)
		{
			filePath = item;
			fileShortName = Path.GetFileNameWithoutExtension(filePath);

			if (Regex.IsMatch(fileShortName, ResourceStringCache.GetString(-1205225386)))
				continue;

			// Replace removes every occurrence of storageName, not only the prefix; a file named
			// exactly storageName gets the empty category, matching GetFileName's default.
			category = fileShortName
				.Replace(this.storageName ?? string.Empty, string.Empty)
				.TrimStart(new[] { '_' });

			groups.Add(category, filePath);
		}

		foreach (KeyValuePair<string, string> item in groups)
			if (!this.writers.ContainsKey(item.Key))
				if (this.TryOpenWriter(item.Value, out StreamWriter writer))
				{
					this.writers.Add(item.Key, writer);

					if (FlagHelper.HasFlag(this.headerOptions.Conditions, HeaderConditions.OpenObject))
						this.WriteToCategory(item.Key, this.headerOptions.HeaderMessageProvider?.GetHeaderMessage());
				}

		// Keys are collected first because a dictionary cannot be changed while it is being
		// enumerated.
		var categoriesToDispose = new List<string>();
		foreach (KeyValuePair<string, StreamWriter> item in this.writers)
			if (!groups.ContainsKey(item.Key))
				categoriesToDispose.Add(item.Key);

		foreach (string item in categoriesToDispose)
		{
			this.writers[item].Dispose();
			this.writers.Remove(item);
		}
	}

	/// <summary>
	/// Keeps only zips whose name, once storageName and the separator are removed, parses exactly
	/// with the timestamp format that Flush uses; other files are ignored.
	/// </summary>
	private void LoadArchive()
	{
		this.archive.Clear();

		string[] zipFolders = Directory.GetFiles(this.storagePath, this.storageName + ResourceStringCache.GetString(-1205225402), SearchOption.TopDirectoryOnly);

		foreach (string fileFolder in zipFolders)
		{
			if (DateTime.TryParseExact(
				Path.GetFileNameWithoutExtension(fileFolder).Replace(this.storageName + ResourceStringCache.GetString(-1205225296), string.Empty),
				ResourceStringCache.GetString(-1205225304),
				CultureInfo.InvariantCulture,
				DateTimeStyles.None,
				out DateTime archivationDate))
			{
				this.archive.Add(archivationDate, fileFolder);
			}
		}
	}

	/// <summary>
	/// Runs the action and discards any exception it throws.
	/// </summary>
	private void HideExceptions(Action action)
	{
		try
		{
			action();
		}
		catch (Exception)
		{ }
	}
}

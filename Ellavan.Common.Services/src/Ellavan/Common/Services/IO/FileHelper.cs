/*
 * Static file and directory utilities that build GUID-based temp names, delete, move and copy
 * files and directories, and detect a text encoding from the byte order mark; several "Safe"
 * variants trace failures instead of throwing. FileMerger concatenates matching files into one
 * result file and then deletes the sources. The JSON converter round-trips objects through
 * DataContractJsonSerializer as UTF-8 text. MemoryBuffer hands each MemoryContextWriter its own
 * item list, so writes land directly in the buffer, and its readers are built over that same list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace Ellavan.Common.Services.IO
{
	/// <summary>
	/// DeleteFileSafe, MoveFileSafe, DeleteDirectorySafe and both SafeEnumerateFiles overloads
	/// catch exceptions and trace them; CopyFileSafe only pre-checks existence and does not catch,
	/// while MoveFile, CopyDirectory and MoveDirectory let exceptions propagate.
	/// </summary>
	public static class FileHelper
	{
		public static string CreateTempDirectoryName()
		{
			// Returns only a name such as a 36-character hyphenated GUID string; nothing is
			// created on disk.
			return Guid.NewGuid().ToString();
		}

		public static string CreateTempDirectoryName(string parentDirectory)
		{
			ThrowHelper.ThrowIfNullOrEmpty(parentDirectory, "parentDirectory");
			// Still only a path; the caller must create the directory, for example through
			// EnsureDirectory.
			return Path.Combine(parentDirectory, CreateTempDirectoryName());
		}

		public static void EnsureDirectory(string directory)
		{
			if (!Directory.Exists(directory))
			{
				// Directory.CreateDirectory also creates any missing parent directories; the
				// returned DirectoryInfo is not used.
				DirectoryInfo directoryInfo = Directory.CreateDirectory(directory);
			}
		}

		/// <summary>
		/// Every temp file name starts with this, so TempFilesCleaner (029) can find the orphans.
		/// </summary>
		public const string TempFilePrefix = "~tmp";

		public static string CreateTempFileName()
		{
			// Produces names of the form "~tmp<guid>.tmp", with no directory part.
			return string.Format("{0}{1}.tmp", TempFilePrefix, Guid.NewGuid());
		}

		public static string GetTempFilePathByFile(string filePath)
		{
			// The temp path is placed beside filePath, and that directory is created first; the
			// temp file itself is not created.
			string directoryName = Path.GetDirectoryName(filePath);
			EnsureDirectory(directoryName);
			string path = CreateTempFileName(directoryName);
			return path;
		}

		public static string CreateTempFileName(string directory)
		{
			return Path.Combine(directory, CreateTempFileName());
		}

		public static string CreateTempFile(string directory)
		{
			string text = CreateTempFileName(directory);
			// Creating and immediately closing an empty file reserves the name, so the returned
			// path exists on disk.
			using (File.Create(text))
			{
			}
			return text;
		}

		/// <summary>
		/// Recognises only the UTF-8 BOM (EF BB BF) and the UTF-16 little-endian BOM (FF FE);
		/// anything else, and every non-seekable stream, yields Encoding.Default, and the stream is
		/// rewound to 0 so the BOM bytes are not consumed.
		/// </summary>
		public static Encoding DetectEncoding(FileStream fileStream)
		{
			Encoding result;
			if (!fileStream.CanSeek)
			{
				result = Encoding.Default;
			}
			else
			{
				fileStream.Seek(0L, SeekOrigin.Begin);
				byte[] array = new byte[4];
				// The read count is not checked, so for a file shorter than 4 bytes the unread
				// slots stay zero and neither BOM can match.
				fileStream.Read(array, 0, 4);
				Encoding encoding = Encoding.Default;
				if (array[0] == 239 && array[1] == 187 && array[2] == 191)
				{
					encoding = Encoding.UTF8;
				}
				if (array[0] == 255 && array[1] == 254)
				{
					encoding = Encoding.Unicode;
				}
				fileStream.Seek(0L, SeekOrigin.Begin);
				result = encoding;
			}
			return result;
		}

		/// <summary>
		/// A null name is traced as an empty string before the real delete runs.
		/// </summary>
		public static void DeleteFileSafe(string fileName, bool traceInformation)
		{
			if (traceInformation)
			{
				Trace.TraceInformation("Deleting file: '{0}'.", new object[1] { fileName ?? string.Empty });
			}
			DeleteFileSafe(fileName);
		}

		public static void DeleteFileSafe(string fileName)
		{
			// A missing file, or a null name for which File.Exists is false, returns silently.
			if (!File.Exists(fileName))
			{
				return;
			}
			try
			{
				File.Delete(fileName);
				return;
			}
			catch
			{
				// Fallback when a direct delete fails: the file is renamed to "<guid>.deleted" in
				// its own directory so the original name is freed at once.
				string text = Path.Combine(
					Path.GetDirectoryName(fileName),
					string.Format("{0}{1}", Guid.NewGuid().ToString(), ".deleted"));
				try
				{
					File.Move(fileName, text);
					// Opening with DeleteOnClose and FileShare.ReadWrite marks the renamed file
					// for deletion, so it disappears once this and any other open handles close;
					// if the rename or open fails, the file stays and a warning is traced.
					FileStream fileStream = new FileStream(text, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4094, FileOptions.DeleteOnClose);
					fileStream.Dispose();
					return;
				}
				catch (Exception ex)
				{
					Trace.TraceWarning("Failed to delete file '{0}', tried move it to: '{1}'. Exception: {2}", new object[3] { fileName, text, ex });
					return;
				}
			}
		}

		public static void MoveFileSafe(string sourceFileName, string destinationFileName)
		{
			// A missing source is a no-op, and any failure below is traced as an error and
			// swallowed, so callers cannot tell whether the move happened.
			if (!File.Exists(sourceFileName))
			{
				return;
			}
			try
			{
				if (File.Exists(destinationFileName))
				{
					DeleteFileSafe(destinationFileName);
				}
				File.Move(sourceFileName, destinationFileName);
			}
			catch (Exception exception)
			{
				Trace.TraceError("Failed to cut:. Exception: {0}", new object[1] { exception });
			}
		}

		/// <summary>
		/// With overwrite false and an existing destination, File.Move throws; a missing source
		/// also throws.
		/// </summary>
		public static void MoveFile(string sourceFileName, string destinationFileName, bool overwrite = true)
		{
			if (File.Exists(destinationFileName) && overwrite)
			{
				DeleteFileSafe(destinationFileName);
			}
			File.Move(sourceFileName, destinationFileName);
		}

		public static void SetFileEveryoneFullAccessControl(string path)
		{
			// The Everyone rule is added to the existing ACL rather than replacing it.
			FileSecurity accessControl = File.GetAccessControl(path);
			accessControl.AddAccessRule(CreateEveryoneFullAccessControl());
			File.SetAccessControl(path, accessControl);
		}

		private static FileSystemAccessRule CreateEveryoneFullAccessControl()
		{
			// Everyone is identified by the well-known World SID; the rule carries no inheritance
			// flags.
			return new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow);
		}

		public static void CopyFileSafe(string sourceFileName, string destinationFileName)
		{
			Trace.TraceInformation("Copy file from {0} to {1}", new object[2]
			{
				sourceFileName ?? string.Empty,
				destinationFileName ?? string.Empty
			});
			// The copy runs only when the destination is absent and the source exists; otherwise a
			// warning is traced. Exceptions from File.Copy itself are not caught.
			if (!File.Exists(destinationFileName) && File.Exists(sourceFileName))
			{
				File.Copy(sourceFileName, destinationFileName);
				return;
			}
			Trace.TraceWarning("Copy file from {0} to {1} failed. Destination file already exists or source file does not exist.", new object[2]
			{
				sourceFileName ?? string.Empty,
				destinationFileName ?? string.Empty
			});
		}

		public static void DeleteFilesSafe(string path, string searchPattern)
		{
			if (!Directory.Exists(path))
			{
				return;
			}
			// Non-recursive; each file goes through DeleteFileSafe, so one locked file does not
			// stop the rest.
			string[] files = Directory.GetFiles(path, searchPattern);
			foreach (string text in files)
			{
				Trace.TraceInformation("Deleting file: '" + text + "'.");
				DeleteFileSafe(text);
			}
		}

		/// <summary>
		/// Lazy iterator: nothing runs until enumeration. Each yielded stream is open for reading
		/// and owned by the caller, who must dispose it. The predicate receives the full path;
		/// rejected files are skipped silently, files that fail to open are traced and skipped.
		/// </summary>
		public static IEnumerable<FileStream> SafeEnumerateFiles(string path, string searchPattern, Predicate<string> predicate = null)
		{
			if (!Directory.Exists(path))
			{
				yield break;
			}
			string[] filesPaths = Directory.GetFiles(path, searchPattern);
			string[] array = filesPaths;
			foreach (string text in array)
			{
				FileStream fileStream = null;
				try
				{
					if (File.Exists(text) && (predicate == null || predicate(text)))
					{
						fileStream = File.OpenRead(text);
					}
				}
				catch (Exception ex2)
				{
					Trace.TraceWarning($"Failed to open file {text}. Exception: {ex2}");
				}
				// C# forbids yield return inside a try block that has a catch clause, so the
				// stream is captured first and yielded here.
				if (fileStream != null)
				{
					yield return fileStream;
				}
			}
		}

		/// <summary>
		/// Same lazy open-and-yield contract for an explicit path list; missing files are skipped
		/// without a trace.
		/// </summary>
		public static IEnumerable<FileStream> SafeEnumerateFiles(IEnumerable<string> files)
		{
			foreach (string filesPath in files)
			{
				FileStream fileStream = null;
				try
				{
					if (File.Exists(filesPath))
					{
						fileStream = File.OpenRead(filesPath);
					}
				}
				catch (Exception ex)
				{
					Trace.TraceWarning("Failed to open file " + filesPath + ". Exception: " + ex.Message + "->" + ex.StackTrace);
				}
				if (fileStream != null)
				{
					yield return fileStream;
				}
			}
		}

		public static void CopyDirectory(string sourceDirectory, string targetDirectory, bool copySubDirectories)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(sourceDirectory);
			DirectoryInfo[] directories = directoryInfo.GetDirectories();
			if (!directoryInfo.Exists)
			{
				throw new DirectoryNotFoundException("Source directory does not exist: " + sourceDirectory);
			}
			if (!Directory.Exists(targetDirectory))
			{
				Directory.CreateDirectory(targetDirectory);
			}
			FileInfo[] files = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in files)
			{
				// Existing files in the target are overwritten.
				File.Copy(fileInfo.FullName, Path.Combine(targetDirectory, fileInfo.Name), true);
			}
			if (!copySubDirectories)
			{
				return;
			}
			DirectoryInfo[] array = directories;
			foreach (DirectoryInfo directoryInfo2 in array)
			{
				string targetDirectory2 = Path.Combine(targetDirectory, directoryInfo2.Name);
				// Each subdirectory is mirrored by name under the target, recursing with the same
				// flag.
				CopyDirectory(directoryInfo2.FullName, targetDirectory2, copySubDirectories);
			}
		}

		public static void MoveDirectory(string sourceDirectory, string targetDirectory)
		{
			// Every subdirectory plus the root gets a counterpart created under the target first,
			// so file moves below always have a destination folder.
			List<string> list = Directory.GetDirectories(sourceDirectory, "*.*", SearchOption.AllDirectories).ToList();
			list.Add(sourceDirectory);
			foreach (string item in list)
			{
				// Target paths come from text replacement, for example "C:\src\x" with source
				// "C:\src" and target "D:\dst" becomes "D:\dst\x".
				string text = item.Replace(sourceDirectory, targetDirectory);
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
			}
			foreach (string sourceFilePath in Directory.GetFiles(sourceDirectory, "*.*", SearchOption.AllDirectories).ToList())
			{
				string targetFilePath = sourceFilePath.Replace(sourceDirectory, targetDirectory);
				if (File.Exists(targetFilePath))
				{
					// File.Move does not overwrite, so an existing target file is deleted first; a
					// locked target throws and stops the move partway.
					File.Delete(targetFilePath);
				}
				File.Move(sourceFilePath, targetFilePath);
			}
			// Runs only after every file has moved, removing the now-empty source tree.
			Directory.Delete(sourceDirectory, true);
		}

		public static string CreateBackupFileName(string sourceFileName)
		{
			ThrowHelper.ThrowIfNull(sourceFileName, "sourceFileName");
			// For example "C:\d\report.txt" gives "C:\d\report.txt.bck"; nothing is written.
			return Path.Combine(Path.GetDirectoryName(sourceFileName), string.Format("{0}.bck", Path.GetFileName(sourceFileName)));
		}

		public static void CreateDirectoryIfNotExists(string directory)
		{
			ThrowHelper.ThrowIfNullOrEmpty(directory, "directory");
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
		}

		public static void DeleteDirectorySafe(string directory, bool recursive, bool traceInformation)
		{
			if (traceInformation)
			{
				Trace.TraceInformation("Deleting folder: '{0}' (recursive = '{1}').", new object[2]
				{
					directory ?? string.Empty,
					recursive.ToString()
				});
			}
			DeleteDirectorySafe(directory, recursive);
		}

		/// <summary>
		/// Non-recursive by default, so a non-empty directory fails; the failure is traced, not
		/// thrown.
		/// </summary>
		public static void DeleteDirectorySafe(string directory, bool recursive = false)
		{
			ThrowHelper.ThrowIfNullOrEmpty(directory, "directory");
			if (!Directory.Exists(directory))
			{
				return;
			}
			try
			{
				Directory.Delete(directory, recursive);
			}
			catch (Exception exception)
			{
				Trace.TraceWarning("Failed to delete directory {0}. Exception {1}", new object[2] { directory, exception });
			}
		}

		public static string GetCurrentDirectory()
		{
			// This is the folder holding the assembly containing FileHelper, not
			// Environment.CurrentDirectory.
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}
	}
	public class FileMerger
	{
		public static void MergeFiles(string path, string searchPattern, string resultFileName)
		{
			// The search runs before the result file is created, and an existing result file is
			// excluded below, so the result never merges into itself.
			string[] files = Directory.GetFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
			resultFileName = Path.Combine(path, resultFileName);
			files = files.Where(f => !string.Equals(Path.GetFullPath(f), Path.GetFullPath(resultFileName), StringComparison.OrdinalIgnoreCase)).ToArray();
			// Append keeps any existing content of the result file and creates it if missing;
			// FileShare.Read lets others read it during the merge.
			FileStream fileStream = new FileStream(resultFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
			try
			{
				string[] array = files;
				foreach (string sourcePath in array)
				{
					byte[] buffer = new byte[4096];
					FileStream sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read);
					try
					{
						int count;
						while ((count = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
						{
							fileStream.Write(buffer, 0, count);
						}
					}
					finally
					{
						sourceStream.Dispose();
					}
					// The result is flushed after each source file is appended.
					fileStream.Flush();
				}
			}
			finally
			{
				fileStream.Dispose();
			}
			// Sources are deleted only after the result stream is closed; if any copy throws, the
			// deletion loop is never reached, so no source is lost. Files are joined in the order
			// Directory.GetFiles returns them.
			string[] sourceFiles = files;
			for (int i = 0; i < sourceFiles.Length; i++)
			{
				File.Delete(sourceFiles[i]);
			}
		}
	}
	public static class FileStreamHelper
	{
		/// <summary>
		/// Same detection as FileHelper.DetectEncoding, callable as stream.DetectEncoding().
		/// </summary>
		public static Encoding DetectEncoding(this FileStream fileStream)
		{
			Encoding result;
			if (!fileStream.CanSeek)
			{
				result = Encoding.Default;
			}
			else
			{
				fileStream.Seek(0L, SeekOrigin.Begin);
				byte[] array = new byte[4];
				fileStream.Read(array, 0, 4);
				Encoding encoding = Encoding.Default;
				if (array[0] == 239 && array[1] == 187 && array[2] == 191)
				{
					encoding = Encoding.UTF8;
				}
				if (array[0] == 255 && array[1] == 254)
				{
					encoding = Encoding.Unicode;
				}
				fileStream.Seek(0L, SeekOrigin.Begin);
				result = encoding;
			}
			return result;
		}

		/// <summary>
		/// Copies from the source's current position to its end in 32 KB chunks without rewinding
		/// or flushing either stream. Where Stream has an instance CopyTo(Stream), a.CopyTo(b)
		/// binds to that instead, so this runs only when called as FileStreamHelper.CopyTo(a, b).
		/// </summary>
		public static void CopyTo(this FileStream sourceStream, FileStream destStream)
		{
			byte[] array = new byte[32768];
			int count;
			while ((count = sourceStream.Read(array, 0, array.Length)) > 0)
			{
				destStream.Write(array, 0, count);
			}
		}
	}
	public class JsonObjectTextConveter<T> : IObjectTextConverter<T>
	{
		public string ConvertToString(T obj)
		{
			// A new serializer is built on every call, so instances hold no state between
			// conversions.
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
			using (MemoryStream memoryStream = new MemoryStream())
			{
				serializer.WriteObject(memoryStream, obj);
				// ToArray returns only the bytes written, which are decoded as UTF-8 text.
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}

		public T ConvertFromString(string str)
		{
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
			// The string is encoded back to UTF-8, matching ConvertToString; a null string throws
			// from GetBytes.
			using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
			{
				return (T)serializer.ReadObject(memoryStream);
			}
		}
	}
	public class MemoryBuffer<T> : IBuffer<T>
	{
		private string _name;
		private readonly List<T> _items = new List<T>();

		public string Name => this._name;

		/// <summary>
		/// The parameterless constructor supplies typeof(T).Name, so MemoryBuffer&lt;Order&gt; is
		/// named "Order" and a generic T such as List&lt;int&gt; gives "List`1".
		/// </summary>
		private MemoryBuffer(string name)
		{
			this._name = name;
		}

		/// <summary>
		/// Added: the form 030's MemoryBufferedWorkflowBuilder builds, named after the item type.
		/// </summary>
		public MemoryBuffer()
			: this(typeof(T).Name)
		{
		}

		public IBookmarkBasedReader<T> AcquireContextReader(string contextName)
		{
			// Each call creates a reader bound to the given context name and built over this
			// buffer's item list.
			return new BookmarkedReader<T>(new BufferContext(contextName), new ItemSource<T>(this._items));
		}

		public IRollbackCollectionWriter<T> AcquireContextWriter()
		{
			// The writer receives the buffer's own list, so items written appear in the buffer
			// directly; the list has no locking.
			return new MemoryContextWriter<T>(this._items);
		}
	}
	public class MemoryContextWriter<T> : IRollbackCollectionWriter<T>, ICollectionWriter<T>, IDisposable
	{
		private IList<T> _items;

		/// <summary>
		/// Set only as a flag; Dispose does not block further WriteItem calls.
		/// </summary>
		public bool Disposed { get; private set; }

		public MemoryContextWriter(IList<T> items)
		{
			this._items = items;
		}

		public void WriteItem(T item)
		{
			this._items.Add(item);
		}

		public void Dispose()
		{
			Disposed = true;
		}

		public void Undo()
		{
			// Clears the whole list passed in, which for a MemoryBuffer writer is the buffer's
			// list, so items from earlier writers are removed as well.
			this._items.Clear();
		}
	}
}

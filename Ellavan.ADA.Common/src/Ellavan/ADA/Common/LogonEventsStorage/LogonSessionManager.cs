/*
 * Wraps a logon session storage for one database: it imports compressed event files into it,
 * queries sessions and applies retention. The constructor also creates a reader-writer lock named
 * after the database, which callers take around imports. ImportFiles registers files with a
 * processing session and commits in batches, raising FileImported for each file only after the
 * commit that holds it, or at once for files that are not compressed. Dispose releases both the
 * storage and the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LogonSessionManagement.Interfaces;
using LogonSessionManagement.Interfaces.LogonSession;
using LogonSessionManagement.Retention;
using Ellavan.ADA.AuditDataModel;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	/// <summary>
	/// Manages logon session information
	/// </summary>
	public class LogonSessionManager : ILogonSessionManager, IDisposable
	{
		#region Constants
		/// <summary>
		/// 10 MiB, that is 10,485,760 bytes of registered input before a commit.
		/// </summary>
		const long FILE_SIZE_TO_PROCESS_BY_PORTIONS = 10 * 1024 * 1024;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="LogonSessionManager"/> class.
		/// </summary>
		/// <param name="database">The database.</param>
		public LogonSessionManager(IDatabase database, LogonSessionOptions options)
		{
			this.database = database;
			this.storage = new LogonSessionManagement.LogonSessionStorage(database.Name);
			if ( options.SynchronizationContext == SynchronizationContextType.Mutex )
			{
				Trace.TraceInformation("Mutex synchronization context will be used");
				// The lock name is the shared constant plus a SHA-1 hash of the lower-cased
				// database name, so managers on the same database in any letter case get the same
				// lock; Mutex picks this kind, every other value picks the resource lock below.
				this.synchronizationContext = new MutexReaderWriterSynchronizationContext(Constants.SynchronizationContextName + Hash.CreateSHA1Hash(database.Name.ToLower()));
			}
			else
			{
				Trace.TraceInformation("Read blocking synchronization context will be used");
				this.synchronizationContext = new ReaderWriterResourceLock(Constants.SynchronizationContextName + Hash.CreateSHA1Hash(database.Name.ToLower()));
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Occurs when file imported.
		/// </summary>
		public event EventHandler<ItemImportedEventArgs> FileImported;
		#endregion

		#region Properties
		private readonly LogonSessionManagement.LogonSessionStorage storage;
		private readonly IDatabase database;
		private readonly IReaderWriterSynchronizationContext synchronizationContext;

		public IReaderWriterSynchronizationContext SynchronizationContext
		{
			get { return this.synchronizationContext; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Imports logon session information from file(s) to database.
		/// </summary>
		/// <param name="context">Processing context.</param>
		/// <param name="files">Logon session files.</param>
		public void ImportFiles(string context, IEnumerable<string> files)
		{
			// An empty list returns before a processing session is opened.
			if ( !files.Any() )
				return;

			using ( ILogonProcessingSession session = this.storage.OpenProcessingContext(context))
			{
				long byteCounter = 0;
				List<string> processedFiles = new List<string>();

				foreach ( string fileToImport in files )
				{
					// Files that vanished since listing are skipped without raising FileImported.
					if ( !File.Exists(fileToImport) )
						continue;
					long fileSize = new FileInfo(fileToImport).Length;

					Trace.TraceInformation("Processing file {0} into database {1}. Size is {2}", fileToImport, this.database.Name, fileSize);

					// An uncompressed file is not imported but is still reported as imported, so
					// the processor's handler moves it out of the input directory.
					if ( !CompressedFile.IsFileCompressed(fileToImport) )
					{
						Trace.TraceWarning("File {0} is not compressed", fileToImport);
						OnFileItemImported(new ItemImportedEventArgs(fileToImport));
						continue;
					}

					session.RegisterFile(fileToImport);
					processedFiles.Add(fileToImport);
					byteCounter += fileSize;

					// Process database by portions to avoid 64k problems
					if ( byteCounter > FILE_SIZE_TO_PROCESS_BY_PORTIONS )
					{
						byteCounter = 0;

						Trace.TraceInformation("Committing changes to database");
						session.Commit();
						processedFiles.ForEach(item =>
						{
							OnFileItemImported(new ItemImportedEventArgs(item));
						});
						processedFiles.Clear();
					}
				}

				// The final commit covers whatever remains under the limit; it also runs when
				// every file was skipped.
				session.Commit();
				processedFiles.ForEach(item =>
				{
					OnFileItemImported(new ItemImportedEventArgs(item));
				});
				processedFiles.Clear();
			}

			Trace.TraceInformation("Files processed successfully");
		}

		/// <summary>
		/// Unlike ImportFiles, checks neither existence nor compression and commits the single file
		/// at once.
		/// </summary>
		public void ImportFile(string context, string fileName)
		{
			Trace.TraceInformation("Processing file {0} into database {1}", fileName, this.database.Name);

			using ( ILogonProcessingSession session = this.storage.OpenProcessingContext(context))
			{
				session.RegisterFile(fileName);
				session.Commit();

				OnFileItemImported(new ItemImportedEventArgs(fileName));

				Trace.TraceInformation("File processed successfully");
			}
		}

		/// <summary>
		/// Gets the session details as per the specified input
		/// </summary>
		/// <param name="userName">User's distinguished name. Can be <c>null</c></param>
		/// <param name="domain">User's domain. Can be <c>null</c></param>
		/// <param name="when">The PIT to get the session for</param>
		/// <param name="where">Machine name</param>
		/// <param name="logonId">Logon id</param>
		/// <returns>Session record</returns>
		public IEnumerable<NetworkInfo> GetSessions(string userName, string domain, DateTime when, string where = null, long logonId = 0)
		{
			return GetSessions(userName, domain, when, where, logonId, SessionType.Interactive | SessionType.Remote);
		}

		/// <summary>
		/// Performs the retention.
		/// </summary>
		/// <param name="conditions">The retention conditions</param>
		public void PerformDatabaseRetention(IEnumerable<RetentionCondition> conditions, RetentionMethod method)
		{
			storage.DoRetention(conditions, method);
		}

		public void Dispose()
		{
			if ( this.storage != null )
				this.storage.Dispose();
			if ( this.synchronizationContext != null )
				synchronizationContext.Dispose();
		}
		#endregion

		#region Private Methods
		private IEnumerable<NetworkInfo> GetSessions(string userName, string domain, DateTime when, string where, long logonId, SessionType type)
		{
			var result = new List<NetworkInfo>();
			var query = new SessionQuery(when)
			{
				Computer = where,
				UserName = userName,
				UserDomain = domain,
				SessionType = type,
			};

			if ( logonId > 0 )
				query.LogonID = logonId;

			foreach ( var ufa in storage.GetSessions(query) )
			{
				if ( !string.IsNullOrEmpty(ufa.From.FromAddress) && ufa.From.FromAddress != "127.0.0.1" )
					result.Add(new NetworkInfo
					{
						Workstation = ufa.From.FromAddress.ToLower(),
						MAC = ufa.From.MAC ?? string.Empty,
						Logon = ufa.SessionStartDate ?? DateTime.MinValue,
						Logoff = ufa.SessionEndDate ?? DateTime.MinValue
					});
			}

			return result;
		}

		protected virtual void OnFileItemImported(ItemImportedEventArgs e)
		{
			if (this.FileImported != null)
				this.FileImported(this, e);
		}
		#endregion
	}
}

/*
 * Imports queued compressed logon event files into per-computer logon databases in parallel.
 * ProcessLogonEvents reads the logon settings to choose the lock type, groups the files by the
 * computer name parsed from each file, sorts each group by end time and starts one pool task per
 * computer. Each task opens a LogonSessionManager on that computer's database, holds its write
 * lock while importing, and moves every file the manager reports as imported into the repository's
 * logon events directory. All tasks are started before any is awaited, so up to concurrentThreads
 * imports run at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Properties;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Common.LogonEventsStorage
{
	public class LogonEventsProcessor
	{
		#region Constructor
		/// <summary>
		/// Defaults to one worker thread, so imports for different computers run one after another.
		/// </summary>
		public LogonEventsProcessor(string path, string domainName, ILogger logger)
		{
			this.path = path;
			this.domainName = domainName;
			this.logger = logger;
			this.concurrentThreads = 1;
		}

		public LogonEventsProcessor(string path, string domainName, int concurrentThreads, ILogger logger)
				: this(path, domainName, logger)
		{
			this.concurrentThreads = concurrentThreads;
		}
		#endregion

		#region Properties
		private string path;
		private string domainName;
		private int concurrentThreads;
		private ILogger logger;
		#endregion

		public void ProcessLogonEvents()
		{
			var workerPool = Ellavan.Common.Services.Threading.SmartThreadPool.CreateThreadPool(this.concurrentThreads, ApartmentState.MTA);

			Repository.Repository repository = new Repository.Repository(path);
			var settingsStorage = new LogonSettingsStore(repository.Common.SettingsDirectory);
			LogonSettings logonSettings;
			settingsStorage.LoadSettings(out logonSettings);
			LogonSessionOptions options = new LogonSessionOptions();
			options.SynchronizationContext = logonSettings.UseReadBlockingSync ? SynchronizationContextType.RWLock : SynchronizationContextType.Mutex;

			var manager = new LogonEventsManager(this.path);
			var runners = new Dictionary<AsyncTaskRunner, ImportJob>();
			foreach ( var fileList in GetEventFilesDictionary(manager.GetLogonEventFiles()) )
			{
				var runner = new AsyncTaskRunner(workerPool);
				var parameters = new ImportJob();
				parameters.SetRepository(repository);
				parameters.SetComputerName(fileList.Key);
				parameters.SetFiles(fileList.Value.ConvertAll(item => item.FullPath));
				parameters.SetOptions(options);

				runner.Start(InvokeImportFiles, parameters);
				runners.Add(runner, parameters);
			}

			// Each runner's failure is caught on its own, so the remaining tasks are still
			// awaited. The service record and trace are written only for the first failure, and
			// nothing is recorded when logger is null.
			bool isWarned = false;
			foreach ( var runner in runners )
			{
				try
				{
					runner.Key.Wait();
				}
				catch ( Exception ex )
				{
					if (this.logger != null && !isWarned)
					{
						this.logger.LogRecord(
							new ServiceRecord(Properties.Resources.STR_IMPORT_LOGON_WARNING, this.domainName, Status.Warning, ChangeProviderType.Common.ToString()));
						isWarned = true;
						Trace.TraceWarning("Failed to parse file: {0}, error: {1}", runner.Value.GetComputerName(), ex);
					}
				}
			}
		}

		private void InvokeImportFiles(ImportJob parameters)
		{
			InvokeImportFiles(parameters.GetComputerName(), parameters.GetFiles(), parameters.GetRepository(), parameters.GetOptions());
		}

		private void InvokeImportFiles(string context, IEnumerable<string> files, Repository.Repository repository, LogonSessionOptions options)
		{
			using ( var processor = new LogonSessionManager(repository.LocalDatabases.GetLogonDatabase(context), options) )
			{
				Ellavan.Common.Services.TraceHelper.TraceVerbose("EventsProcessor started work");

				// Fires after the manager commits, so a file leaves the input directory only once
				// its data is in the database. If a file of that name already sits in the
				// destination, the input copy is deleted instead; move errors are traced and leave
				// the file in place.
				processor.FileImported += (sender, args) =>
				{
					var fileName = args.ItemName;
					var destinationFullPath = Path.Combine(repository.LogonEventsDirectory, Path.GetFileName(fileName));
					try
					{
						if ( !File.Exists(destinationFullPath) )
							File.Move(fileName, destinationFullPath);
						else
							File.Delete(fileName);
					}
					catch ( System.Exception ex )
					{
						Trace.TraceWarning("Processed file: {0} can't be moved into Directory: {1}, Error: {2}",
							fileName, repository.LogonEventsDirectory, ex);
					}
				};

				// The lock is named after the database, so other users of the same database are
				// kept out for the whole import; finally releases it even when ImportFiles throws.
				processor.SynchronizationContext.EnterWriteLock();
				try
				{
					processor.ImportFiles(context, files);
				}
				finally
				{
					processor.SynchronizationContext.ExitWriteLock();
				}
			}
		}

		private static IDictionary<string, List<EllaVanEventFile>> GetEventFilesDictionary(string[] files)
		{
			// Case-insensitive keys put files whose computer names differ only in case into the
			// same group and so into one import job.
			var result = new Dictionary<string, List<EllaVanEventFile>>(StringComparer.OrdinalIgnoreCase);

			foreach ( var file in files )
			{
				var eventFile = new EllaVanEventFile(file);
				List<EllaVanEventFile> list;
				if ( !result.TryGetValue(eventFile.ComputerName, out list) )
				{
					list = new List<EllaVanEventFile>();
					result.Add(eventFile.ComputerName, list);
				}
				list.Add(eventFile);
			}

			// sort lists to feed log files in proper order. 
			// will help for DCs, with several logon events files in parallel 
			foreach ( var list in result )
				list.Value.Sort((x, y) => x.EndDT.CompareTo(y.EndDT));

			return result;
		}

		/// <summary>
		/// Carries one computer's import inputs to the pool task; as a struct it is copied into the
		/// runner and the dictionary after its setters have run.
		/// </summary>
		private struct ImportJob
		{
			private string computerName;
			private IList<string> fileNames;
			private Repository.Repository repository;
			private LogonSessionOptions options;

			#region Public methods and properties
			internal string GetComputerName()
			{
				return computerName;
			}

			internal void SetComputerName(string value)
			{
				this.computerName = value;
			}

			internal IList<string> GetFiles()
			{
				return fileNames;
			}

			internal void SetFiles(IList<string> value)
			{
				this.fileNames = value;
			}

			internal Repository.Repository GetRepository()
			{
				return repository;
			}

			internal void SetRepository(Repository.Repository value)
			{
				this.repository = value;
			}

			internal LogonSessionOptions GetOptions()
			{
				return options;
			}

			internal void SetOptions(LogonSessionOptions value)
			{
				this.options = value;
			}
			#endregion
		}
	}
}

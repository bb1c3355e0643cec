/*
 * Manages one service-messages log file in a directory. It builds the logger chain that reads and
 * writes that file, renames the file aside with a UTC timestamp suffix, and hands old copies to
 * RetentionHelper for deletion. PerformRetention backs up first and then cleans up, so the current
 * file becomes one of the copies that cleanup may later remove.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.Logging
{
	public class LegacyLoggerManager : ILoggerManager, IRetentionPolicyByDays
	{
		#region members
		private readonly string loggerDirectory;
		private readonly string logFileName;
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="LegacyLoggerManager"/> class.
		/// </summary>
		/// <param name="loggerDirectory">The logger directory.</param>
		/// <param name="serviceMessagesLogFileName">Original service messages log file name.</param>
		public LegacyLoggerManager(string loggerDirectory, string serviceMessagesLogFileName)
		{
			this.loggerDirectory = loggerDirectory;
			this.logFileName = Path.Combine(loggerDirectory, serviceMessagesLogFileName);
		}
		#endregion

		#region ILoggerManager members
		public ILogger GetLogger()
		{
			var recordConverter = new ServiceRecordConverter();
			// Each call builds a fresh chain: LegacyLogger parses the message, Logger locks and
			// delegates, and the storage persists to the file through the converter and binder.
			return new LegacyLogger(new Logger(new LegacySerializableStorage<ServiceRecord, LegacyServiceRecord>(new ADCRDeserializationBinder(), this.logFileName, recordConverter)));
		}

		public void Backup()
		{
			// Strips the directory from the full path, so Log.dat becomes Log_T, then a stamp from
			// the current UTC time, then .dat, in loggerDirectory.
			string newFile = Path.Combine(loggerDirectory, Path.GetFileNameWithoutExtension(logFileName) + "_T" + AD_Utils.ConstructFileName(DateTime.Now.ToUniversalTime()) + Path.GetExtension(logFileName));
			if (File.Exists(logFileName))
			{
				File.Move(logFileName, newFile);
			}
		}

		public IEnumerable<ILogger> GetBackups()
		{
			throw new NotSupportedException();
		}
		#endregion

		public void PerformRetention(int days)
		{
			try
			{
				// A failed backup is only traced, so cleanup still runs on the files already
				// present.
				Backup();
			}
			catch (Exception ex)
			{
				Trace.TraceError("Failed to backup 'Hidden Service Messages Log' file before performing cleanup.\n" + ex.ToString());
			}

			Trace.TraceInformation("Performing cleanup of retention data. Directory is '{0}'. Days to keep is {1}", loggerDirectory, days);
			try
			{
				RetentionHelper retention = new RetentionHelper();
				// The day count, the snapshot date parser and File.Delete go to RetentionHelper;
				// any exception it throws is traced rather than rethrown.
				retention.PerformFileRetention(loggerDirectory, UntranslatableRes.ServiceMessagesLogFileNameSearchPattern, days, 
					ADSnaps_Shared_functions.TryParseSnapshotDateTime, File.Delete);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Unhandled exception while fulfilling retention policy for 'Long-Term' directory in \"InTimeDataManager\":\n" + ex.ToString());
			}
			Trace.TraceInformation("Performing cleanup of retention data finished");
		}
	}
}

/*
 * Runs one collection pass. Init reads the settings from the "/args:" command-line XML. Then one
 * PowerShell connection looks up the Exchange server FQDN, and another queues each mailbox, with
 * its archive, on MailboxQueue. Main then starts maxConnectionCount collectors on the thread pool
 * and an AsyncEventsWriter that writes to a temp file. When every collector event is set, Main
 * polls EventQueue until it is empty or 30 minutes pass, shuts the writer down, calls Signal and
 * gzip-compresses the temp file to the snapshot path. Init must run first because WriteError and
 * the rest read the static param.
 */
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;
using Ellavan.NOMBA.ExchangeWorker.EventWriter;
using Ellavan.NOMBA.ExchangeWorker.MailboxAuditLogCollector;
using Ellavan.NOMBA.ExchangeWorker.PowershellConnections;
using Ellavan.NOMBA.ExchangeWorker.Properties;
using Ellavan.Common.Services.Threading;

using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Threading;

namespace Ellavan.NOMBA.ExchangeWorker
{
	static class ExchangeWorker
	{
		/// <summary>
		/// Set once at the start of Main from the registry, before the command line is parsed; it
		/// is public so other code can read it.
		/// </summary>
		public static bool ExtendedLogging;
		/// <summary>
		/// Stays null until tracing is set up in Main, so Signal does nothing if Main fails before
		/// that point.
		/// </summary>
		private static WatchDogSignal signal;
		/// <summary>
		/// Filled by Init; WriteError reads errorSnapshotPath from it on any thread, so errors can
		/// only be written to the file after Init has run.
		/// </summary>
		private static CollectParams param;

		/// <summary>
		/// Holds each error text already appended to the error snapshot, so a repeated error is
		/// written once; access is serialized by locking on the list itself.
		/// </summary>
		private static List<string> errorList = new List<string>();

		static void Main()
		{
			ExtendedLogging = global::NOMBA.NombaRegistryKeys.ReadEWorkerExtendedTrace();

			// Starts empty so that the File.Exists check in finally finds nothing when the run
			// fails before the temp path is built.
			string tempFilePath = string.Empty;
			try
			{
				// Must come before InitTracing, because the trace path and prefix are read from
				// the parsed parameters.
				Init(out param);
				ExchangeWorkerTraceHelper.InitTracing(param.tracePath, param.tracePrefix);
				// The logged description includes the user name but leaves out userPwd.
				Trace.TraceInformation(@"CommandLineArgs: " + param);

				signal = new WatchDogSignal();
				Trace.TraceInformation(Environment.NewLine);
				Trace.TraceInformation(Environment.NewLine);
				Trace.TraceInformation(@"Start collection task");
				Trace.TraceInformation(@"Start the powershell connection factory");
				Trace.TraceInformation(@"Maximum number of connections is " + param.maxConnectionCount);

				//initialize powershell connection factory...
				PowershellConnectionFactory psConnection = new PowershellConnectionFactory();
				string exchangeServerFqdn = string.Empty;
				// On any failure the FQDN stays empty, and that empty value is still handed to the
				// writer.
				ReadExchangeServerFqdn(param, psConnection, out exchangeServerFqdn);
				MailboxAuditLogEventWriter.ExchangeServerFqdn = exchangeServerFqdn;

				//initialize list of mailboxes for every connection
				AddTaskToQueue(param, psConnection);

				Trace.TraceInformation(@"Connections are up and running");

				//create temp snapshot
				tempFilePath = param.snapshotPath + @".tmp";

				//initialize async writer
				AsyncEventsWriter asyncEventsWriter = new AsyncEventsWriter(tempFilePath);

				//it runs until some write-to-file done
				asyncEventsWriter.Start(param);

				Trace.TraceInformation(@"Message collectors are up and running");

				//list of collectors
				var readCollectorEvents = new List<ManualResetEvent>();

				// One parser instance is passed to every collector.
				var parser = new Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser.IdentityParser();

				//run collectors...
				for (int index = 0; index < param.maxConnectionCount; ++index)
				{
					ManualResetEvent manualEvent = new ManualResetEvent(false);
					ThreadPool.QueueUserWorkItem(new SingleMailboxAuditCollector(param, manualEvent, psConnection, parser).Collect);
					readCollectorEvents.Add(manualEvent);
				}

				Trace.TraceInformation(@"Wait till all messages are taken");

				//wait till all readers done...
				WaitHelper.WaitAll(readCollectorEvents);

				Trace.TraceInformation(@"Messages were taken, wait for saving...");

				// A limit of 30 * 60 = 1800 seconds with 1-second polls, so after 1800 polls the
				// loop stops even if events remain and the writer is shut down anyway.
				int timeOut = 30 * 60;
				int secondsWaited = 0;
				int secondStep = 1;

				Trace.TraceInformation(@"Now waiting for the end of the writing...");

				//how wait till writer aggregates the rest of the queue...
				while (!EventQueue.IsEmpty())
				{
					Thread.Sleep(secondStep * 1000);
					secondsWaited += secondStep;
					if (secondsWaited >= timeOut)
					{
						Trace.TraceInformation(@"Wait for writer timeout, shutdowning...");
						break;
					}
				}

				Trace.TraceInformation(@"Writing done");
				asyncEventsWriter.Shutdown();

				Trace.TraceInformation(@"Send signal to service");

				// The service is signalled before the snapshot is compressed, so compression
				// happens after the signal.
				Signal();

				//For debugging
				if (param.dbgPause > 0)
				{
					Trace.TraceInformation(@"Wait " + param.dbgPause);
					Thread.Sleep(param.dbgPause * 1000);
					Trace.TraceInformation(@"Wait done");
				}

				//writing a snapshot
				Trace.TraceInformation(@"Save collected data to temp file  " + tempFilePath + @" and then compress to file " + param.snapshotPath);
				FileCompressionServices.Compess(tempFilePath, param.snapshotPath);
				Trace.TraceInformation(@"Work done");
			}
			catch (Exception e) //to prevent unhandled exception
			{
				Trace.TraceError(e.ToString());
				WriteError(string.Format(Properties.Resources.COLLECT_AUDIT_DATA_ERROR, param.serverFQDN, e.Message));
			}
			finally
			{
				// Runs on success and on failure; errors while deleting are swallowed so cleanup
				// cannot throw out of Main.
				if (File.Exists(tempFilePath))
				{
					try
					{
						Trace.TraceInformation(@"Remove temp file " + tempFilePath);
						File.Delete(tempFilePath);
					}
					catch (Exception)
					{
					}
				}
			}
			Trace.TraceInformation(@"_______    End collection task    _______");
		}
		/// <summary>
		/// Takes the text after the first argument containing "/args:" in any letter case; for
		/// example "/ARGS:&lt;x/&gt;" gives "&lt;x/&gt;", since 6 is the length of "/args:".
		/// Required values are read as given, and optional ones override the field defaults only
		/// when present and non-empty.
		/// </summary>
		private static void Init(out CollectParams param)
		{
			param = null;
			string serializedCollectorsParams = null;

			foreach (string arg in Environment.GetCommandLineArgs())
			{
				int index = arg.ToLower().IndexOf(@"/args:");
				if (index >= 0)
				{
					serializedCollectorsParams = arg.Substring(index + 6);
					break;
				}
			}

			SimpleStorage simple = SimpleStorage.ReadFromXml(serializedCollectorsParams);

			param = new CollectParams();

			param.serverFQDN = simple.GetData("CollectorParams", "serverFQDN", "serverFQDN");
			global::NOMBA.Configuration.NombaSettings settings = ReadSettings(simple);
			param.userName = settings.ScopeSettings.AccountInfo.UserName;
			// The account comes from the stored configuration rather than the XML, and the
			// password is turned from a SecureString into a plain string.
			param.userPwd = SecureStringServices.SecureStringToString(settings.ScopeSettings.AccountInfo.Password);
			param.snapshotPath = simple.GetData("CollectorParams", "Snapshot", "snapshotPath");
			param.errorSnapshotPath = simple.GetData("CollectorParams", "Snapshot", "errorSnapshotPath");
			param.mbxData = simple.GetData("CollectorParams", "Snapshot", "mbxData");
			param.oldMbxData = simple.GetData("CollectorParams", "Snapshot", "oldMbxData");
			// A present value that is not a number makes Convert.ToUInt32 throw FormatException,
			// which fails the whole run through Main's catch.
			param.getMailboxResultSize = 200;
			string resultSize = simple.GetData("CollectorParams", "Options", "getMailboxResultSize");
			if (!string.IsNullOrEmpty(resultSize))
			{
				param.getMailboxResultSize = Convert.ToUInt32(resultSize);
			}
			// Unlike the other options this one has no emptiness check, so the field default of 8
			// is always replaced by the converted value.
			param.maxConnectionCount = Convert.ToInt32(simple.GetData("CollectorParams", "Options", "maxConnectionCount"));
			string value = simple.GetData("CollectorParams", "Options", "dbgPause");
			if (!string.IsNullOrEmpty(value))
			{
				param.dbgPause = Convert.ToInt32(value);
			}
			value = simple.GetData("CollectorParams", "Options", "maxCollectEvents");
			if (!string.IsNullOrEmpty(value))
			{
				param.maxCollectEvents = Convert.ToInt32(value);
			}

			param.tracePath = simple.GetData("CollectorParams", "Options", "tracePath");
			param.tracePrefix = simple.GetData("CollectorParams", "Options", "traceNamePrefix");
		}
		/// <summary>
		/// Both IDs go through the Guid constructor, which throws on null or malformed text; the
		/// configuration is then loaded for that plan and scope pair.
		/// </summary>
		private static global::NOMBA.Configuration.NombaSettings ReadSettings(SimpleStorage simple)
		{
			string value2 = simple.GetData(@"CollectorParams", @"ConfigSettings", @"monitoringPlanId");
			string value3 = simple.GetData(@"CollectorParams", @"ConfigSettings", @"scopeId");
			return global::NOMBA.Configuration.ConfigurationHelper.ReadNombaConfiguration(new Guid(value2), new Guid(value3));

		}
		/// <summary>
		/// Builds the resume state for one mailbox or archive from the previous run's data, keyed
		/// by the GUID string under "CollectorParams\Mailboxes". startDate keeps its default when
		/// no StartDate is stored.
		/// </summary>
		private static SingleMailboxCollectParams CreateCollectorParams(Guid mailboxGuid, string displayName, SimpleStorage storage)
		{
			SingleMailboxCollectParams singleMailboxCollectParams = new SingleMailboxCollectParams();
			string mailboxGuidStr = mailboxGuid.ToString();
			singleMailboxCollectParams.mailboxGuid = mailboxGuid;
			singleMailboxCollectParams.DisplayName = displayName;

			Trace.TraceInformation(@"Mailbox guid: " + mailboxGuidStr);
			singleMailboxCollectParams.lastCollectedEventId = storage.GetData(@"CollectorParams\Mailboxes", mailboxGuidStr, @"LastCollectedEventId");
			Trace.TraceInformation(@"Last collected event ID: " + singleMailboxCollectParams.lastCollectedEventId);

			string dateString = storage.GetData(@"CollectorParams\Mailboxes", mailboxGuidStr, @"StartDate");

			if (!string.IsNullOrEmpty(dateString))
			{
				Trace.TraceInformation(@"startKey: " + dateString);
				// Convert.ToDateTime parses with the current culture.
				singleMailboxCollectParams.startDate = Convert.ToDateTime(dateString);
			}

			return singleMailboxCollectParams;
		}
		/// <summary>
		/// Runs Get-ExchangeServer for the configured server name and takes the Fqdn attribute only
		/// when exactly one object comes back. Zero or several results, a null result or any
		/// exception leave the output empty; exceptions are only traced.
		/// </summary>
		private static void ReadExchangeServerFqdn(
			CollectParams param,
			PowershellConnections.IPowershellConnectionFactory psConnection,
			out string exchangeServerFqdn)
		{
			exchangeServerFqdn = string.Empty;

			try
			{
				using (Ellavan.Powershell.IPowershellConnection connection = psConnection.Create(param, true))
				{
					string readServerScript = @"Get-ExchangeServer -Identity '{0}' | select fqdn";
					{
						// The server name is escaped before it is placed inside the single-quoted
						// -Identity argument.
						string invokeString = string.Format(readServerScript, Ellavan.Powershell.PowershellHelpers.CommonHelper.EscapeString(param.serverFQDN));

						using (Ellavan.Powershell.IPowershellCommand commandGetExchangeServer = connection.CreateCommand())
						{
							Collection<PSObject> serverResult = commandGetExchangeServer.Execute(invokeString);
							if (serverResult != null)
							{
								Trace.TraceInformation(@"ReadExchangeServerFqdn: Result collection count " + serverResult.Count);
								if (serverResult.Count == 1)
								{
									exchangeServerFqdn = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(serverResult.First(), @"Fqdn");
								}
							}
							else
							{
								Trace.TraceWarning(@"ReadExchangeServerFqdn: Didn't execute correctly...");
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				Trace.TraceInformation(@"Cannot read ExchangeServerFqdn. Error: " + (err == null ? null : err.ToString()));
			}
			Trace.TraceInformation(@"Exchange server FQDN: " + exchangeServerFqdn);
		}

		/// <summary>
		/// Loads the supported mailbox types, lists the databases on the configured server and
		/// collects mailboxes from each one. Each mailbox is then queued with resume state from the
		/// old mailbox data. Any exception is traced and swallowed, so mailboxes queued before the
		/// failure stay in the queue.
		/// </summary>
		private static void AddTaskToQueue(
			CollectParams param,
			PowershellConnections.IPowershellConnectionFactory psConnection)
		{
			try
			{
				//read list of mailboxes to be monitored...
				using (Ellavan.Powershell.IPowershellConnection connection = psConnection.Create(param, true))
				{
					SimpleStorage oldMbxData = SimpleStorage.ReadFromXml(param.oldMbxData);

					global::NOMBA.Powershell.Settings.NombaSettingsManager nombaSettingsManager = new global::NOMBA.Powershell.Settings.NombaSettingsManager(global::NOMBA.Configuration.ConfigurationHelper.GetShortTermStoragePath());
					var nombaSettings = nombaSettingsManager.Load();

					var knownTypes = nombaSettings.SupportedMailboxTypes;

					var databases = global::NOMBA.Audit.DatabaseSearcher.EnumerateDatabases(connection, param.serverFQDN);

					List<global::NOMBA.PowershellHelpers.PSMailbox> psMailboxes = new List<global::NOMBA.PowershellHelpers.PSMailbox>();

					foreach (var currentDb in databases)
					{

						// A fresh enumerator per database, each given the configured result size
						// and the supported types.
						var enumerator = new global::NOMBA.PowershellHelpers.MailboxEnumerator(param.getMailboxResultSize, knownTypes);

						// ToList runs the enumeration fully for this database before the next one
						// is read.
						var dbMailboxes = enumerator.GetMailboxes(connection, param.serverFQDN, currentDb).ToList();

						psMailboxes.AddRange(dbMailboxes);
					}

					Trace.TraceInformation(@"Mailbox count " + psMailboxes.Count);

					foreach (var mailbox in psMailboxes)
					{
						var mailboxParams = CreateCollectorParams(mailbox.Guid, mailbox.DisplayName, oldMbxData);
						mailboxParams.PrimarySMTP = mailbox.PrimarySmtpAddress;
						// An archive exists when ArchiveGuid is non-empty; its resume state is
						// looked up by the archive GUID and nested in the mailbox entry, so one
						// queue item covers both.
						if (mailbox.ArchiveGuid != Guid.Empty)
						{
							Trace.TraceInformation(@"This mailbox has archive: " + mailbox.ArchiveGuid);
							mailboxParams.archiveParams = CreateCollectorParams(mailbox.ArchiveGuid, mailbox.DisplayName, oldMbxData);
						}
						MailboxQueue.Queue(mailboxParams);
						Trace.TraceInformation(@"Read mailbox was added to queue " + mailboxParams.mailboxGuid);
					}
				}
			}
			catch (Exception e)
			{
				Trace.TraceInformation(@"Creating of tasks. Hmm. Error: " + (e == null ? null : e.ToString()));
			}
		}

		/// <summary>
		/// Public so other code can signal; before the signal object exists this does nothing.
		/// </summary>
		public static void Signal()
		{
			if (signal != null)
			{
				signal.Signal();
			}
		}

		/// <summary>
		/// Adds a trailing newline if missing, so "x" and "x" plus newline count as the same entry.
		/// Every call is traced, but under the lock only the first occurrence of each text is
		/// appended to the error snapshot file in Unicode.
		/// </summary>
		public static void WriteError(string error)
		{
			if (!error.EndsWith(Environment.NewLine))
			{
				error += Environment.NewLine;
			}

			Trace.TraceError(@"Error: " + error);
			lock (errorList)
			{
				if (!errorList.Contains(error))
				{
					using (StreamWriter sw = new StreamWriter(param.errorSnapshotPath, true, Encoding.Unicode))
					{
						sw.Write(error);
					}
					errorList.Add(error);
				}
			}
		}
	}
}

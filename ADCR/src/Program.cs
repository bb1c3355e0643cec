/*
 * Entry point of a Windows Forms tool. It parses its command line and then takes one of four
 * paths: removing an agent, opening a licensed wizard window in audit mode, running one scope
 * item's collection workflow over a connection, or running a scheduled workflow for a whole
 * container. PrepareApplyMode runs first and may take a named single-instance lock, which is kept
 * in the shared singleInstance field and released in Main's finally block. Errors that escape any
 * path reach Main's catch, which traces them and then either shows a message box or exits with
 * code 1.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Exchange.Workflow;
using Ellavan.ADA.GroupPolicy;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Tracing;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.ADA.ConfigFileEngine;
using AgentsHelper = Ellavan.ADA.Common.AgentsHelper;

internal static class Program
{
	public static bool LegacyFlag;
	/// <summary>
	/// Set only in audit mode by RunTask. Main's catch reads it to choose between showing a dialog
	/// and ending the process with exit code 1.
	/// </summary>
	public static bool ShowMessageBoxOnError;
	/// <summary>
	/// Created only by PrepareApplyMode, for runs with no scope item outside audit mode. It stays
	/// null otherwise, so Main's finally block checks it before disposing.
	/// </summary>
	private static SingleInstance singleInstance;

	[STAThread]
	static void Main(string[] args)
	{
		try
		{
			// Registered before parsing, so exceptions left unhandled on any thread of the domain
			// are traced by Application_UnhandledException.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(Application_UnhandledException);

			AdArguments commandLineArguments;
			if (!AdArgumentsParser.TryParse(args, out commandLineArguments))
			{
				// A parse failure becomes an exception so it follows the trace path in the catch
				// below. ShowMessageBoxOnError is still false at this point, so the process ends
				// with code 1.
				throw new Exception("COMMAND_LINE_ARGUMENTS_ERROR");
			}

			// True only when PrepareApplyMode caught OperationAlreadyExecutingException; the run
			// then exits with code 0.
			bool needStop = PrepareApplyMode(commandLineArguments);
			if (needStop)
			{
				Environment.Exit(0);
			}

			if (commandLineArguments.IsRemoveServiceMode)
			{
				InitializationManager.InitializeDummySingletonAdConnectionFactories(commandLineArguments.ContainerId, commandLineArguments.AuditSystemId, commandLineArguments.ScopeItemId);

				// Skip(1) drops the first argument, whatever it is. For example, args {"a", "b",
				// "c"} become {"-AGENTREMOVER", "b", "c"}.
				AgentsHelper.AgentRemover agentRemover = new AgentsHelper.AgentRemover();
				// AgentRemover reads its own switch, -AGENTREMOVER, in place of /removeService.
				agentRemover.PerformAction(new[] { "-AGENTREMOVER" }.Concat(args.Skip(1)).ToArray());
			}
			else
			{
				RunTask(commandLineArguments, args);
			}
		}
		catch (Exception runEx)
		{
			# region Trace errors
			// The message and stack trace are written at information level through
			// System.Diagnostics.Trace, so they reach whatever trace listeners are configured.
			string errInfo = "Application is terminated because of following error:" + runEx.Message;
			string st = errInfo + System.Environment.NewLine + runEx.StackTrace + System.Environment.NewLine;
			Trace.TraceInformation(st);
			# endregion

			# region Show message
			if (Program.ShowMessageBoxOnError)
			{
				MessageBox.Show(errInfo, MessageTexts.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				Environment.Exit(1);
			}
			# endregion
		}
		finally
		{
			if (singleInstance != null) {
				singleInstance.Dispose();
			}
		}
	}

	/// <summary>
	/// Wraps the arguments in a tracing decorator and picks the run path. Audit mode executes the
	/// decorator alone and then opens the wizard. A non-empty ScopeItemId runs one scope item's
	/// workflow through a ConnectionExecutionManager. Otherwise a scheduled execution manager for
	/// the container is added to the decorator and executed.
	/// </summary>
	static void RunTask(AdArguments commandLineArguments, string[] args)
	{
		TracingExecutionManager decorator = new TracingExecutionManager(args,
		                                                                commandLineArguments.AuditSystemId,
		                                                                commandLineArguments.ContainerId,
		                                                                commandLineArguments.ScopeItemId,
		                                                                commandLineArguments.ScopeItemName,
		                                                                null);

		if (commandLineArguments.IsAuditMode)
		{
			// Set before decorator.Execute, so failures there or in the wizard are shown in a
			// dialog rather than ending the process silently.
			ShowMessageBoxOnError = true;
			decorator.Execute();
			OpenMainForm(args);
		}
		else
		{
			InitializationManager.InitializeOmitListManager(commandLineArguments.ContainerId, commandLineArguments.AuditSystemId);
			if (commandLineArguments.ScopeItemId != Guid.Empty)
			{
				// Caps the pool at 10 worker and 10 completion-port threads and asks for at least
				// 5 of each. The maximum is set first, so the minimum of 5 lies within the new
				// cap.
				System.Threading.ThreadPool.SetMaxThreads(10, 10);
				System.Threading.ThreadPool.SetMinThreads(5, 5);

				TraceRegistryData(commandLineArguments);

				ScopeItemWorkflowExecutionManager scopeExecutionManager = null;
				// The workflow is chosen by audited system id: the Active Directory id maps to
				// ExchangeScopeItemWorkflow and the Group Policy id to
				// GroupPolicyScopeItemWorkflow. For any other id, scopeExecutionManager stays null
				// and is still passed to the decorator.
				if (commandLineArguments.AuditSystemId.Equals(ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid))
				{
					scopeExecutionManager = new ExchangeScopeItemWorkflow(commandLineArguments.ContainerId, commandLineArguments.ScopeItemId, commandLineArguments.ErrorFileName);
				}
				else if (commandLineArguments.AuditSystemId.Equals(GroupPolicySettings.GroupPolicyAuditedSystemGuid))
				{
					// IncrementalUpdateRequired is read through the AnalyzerArguments view of the
					// same object. The cast throws InvalidCastException if the arguments are not
					// of that type.
					Ellavan.ADA.Common.AnalyzerArguments aargs = (Ellavan.ADA.Common.AnalyzerArguments)commandLineArguments;
					scopeExecutionManager = new GroupPolicyScopeItemWorkflow(commandLineArguments.ContainerId, commandLineArguments.ScopeItemId, commandLineArguments.ErrorFileName, aargs.IncrementalUpdateRequired);
				}

				decorator.AddExecutionManager((IExecutionManager)scopeExecutionManager);
				// Connection factories are set up after the workflow is registered and before
				// connectionExecutionManager runs the decorator.
				InitializationManager.InitializeSingletonAdConnectionFactories(commandLineArguments.ContainerId, commandLineArguments.AuditSystemId, commandLineArguments.ScopeItemId, true);

				using (ConnectionExecutionManager connectionExecutionManager = new ConnectionExecutionManager(commandLineArguments.ScopeItemName, decorator))
				{
					try
					{
						connectionExecutionManager.Execute();
					}
					catch(Exception ex)
					{
						# region ResultStatusTracing
						// A status is written only when the error file named on the command line
						// already exists. The status carries the scope name and the exception
						// message and goes through IpcWorkflowResultStatusClient.
						if (File.Exists(commandLineArguments.ErrorFileName))
						{
							string statusDetails = "Scope " + commandLineArguments.ScopeItemName + " scrubber analysis. " + ex.Message;
							WorkflowResultStatusManager resultsManager = new IpcWorkflowResultStatusClient(commandLineArguments.ErrorFileName);
							resultsManager.SetStatus(WorkflowComponentStatus.Error, statusDetails);
						}
						# endregion
						// A bare throw keeps the original stack trace for the trace written in
						// Main.
						throw;
					}
					finally
					{
						// Runs on both success and failure, and before the using block disposes
						// connectionExecutionManager, so the singleton's PowerShell sessions are
						// released either way.
						Singleton<AALValidPowerShellSessionCreator>.Instance.ReleaseAllConnections();
					}
				}
			}
			else
			{
				TimeSpan timeout;
				// Applies the container's threading settings and returns the timeout that the
				// scheduled execution manager is built with.
				ADCRModuleSettingsManager.ApplyContainerThreadingSettings(commandLineArguments.ContainerId, commandLineArguments.AuditSystemId, out timeout);
				IExecutionManager scheduledExecutionManager = ExecutionManagerFactory.GetScheduledExecutionManager(commandLineArguments, timeout);

				decorator.AddExecutionManager(scheduledExecutionManager);
				decorator.Execute();
			}
		}
	}

	/// <summary>
	/// Initializes the admin audit log, registry-key and SuperSettings singletons for the scope
	/// item, then traces the advanced-settings registry values.
	/// </summary>
	private static void TraceRegistryData(AnalyzerArguments commandLineArguments)
	{
		Singleton<AdminAuditLogSettingsManager>.Instance.Initialize(commandLineArguments.ScopeItemName);
		Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(commandLineArguments.ScopeItemName);
		Singleton<SuperSettings>.Instance.Initialize(commandLineArguments.ScopeItemName, commandLineArguments.DataCollectionType);
		TraceAdAdvancedSettingsRegistry(commandLineArguments.ScopeItemName);
	}

	private static void TraceAdAdvancedSettingsRegistry(string scopeItemName)
	{
		Singleton<RegistryKeysManager>.Instance.InitializeMORegistryNode(scopeItemName);
		try
		{
			// A failure while reading the registry is traced only as a warning, so the scope run
			// continues.
			Trace.TraceInformation("We are reading AD collection advanced settings regkeys for scope item {0}:", scopeItemName);
			RegistryTracer.TraceRegistryNodes();
		}
		catch (Exception ex)
		{
			Trace.TraceWarning("Error while reading AD collection advanced settings regkeys:{0}", ex);
		}
	}


	/// <summary>
	/// Checks the license first; without a license, only a message box appears. With one, it loads
	/// task definitions for the three audited systems and reads an optional parent window handle.
	/// It then builds MainForm with six pages and shows it either as the application's main window
	/// or as a modal dialog over the parent.
	/// </summary>
	private static void OpenMainForm(string[] args)
	{
		bool result = new LicenseVerifier().CheckLicense(Guid.Parse(ConfigurationApplications.CValidGuids));

		if (result)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			var customInfoStorage = new TaskInfoConfigServerNewSchemaStorage(new List<Guid> {
				ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid,
				ExchangeSettings.ExchangAuditedSystemGuid,
				GroupPolicySettings.GroupPolicyAuditedSystemGuid });

			var manager = customInfoStorage;

			var taskDefinitions = manager.Load();

			Trace.TraceInformation("Read host window handle:");
			// Get Parent handle
			int tWindowHandle = -1;
			// The handle is always read from args[1], starting after its first eight characters,
			// the length of "/PARENT=". For example, args[1] = "/PARENT=1234" gives 1234. A
			// non-numeric remainder makes Convert.ToInt32 throw FormatException.
			if (args.Length > 1)
			{
				foreach (string arg in args)
				{
					if ((arg.IndexOf("/PARENT=") != -1))
					{
						string tSubStr = args[1].Substring(8);
						tWindowHandle = Convert.ToInt32(tSubStr);
					}
				}
			}

			// DomainName of the first task definition, or null when none were loaded.
			var  domain = taskDefinitions.FirstOrDefault()?.DomainName;
			bool enableTracing = Shared_Methods.GetTraceLevelFromReg();


			var mainForm = new MainForm((IEnumerable<CTaskInfo>)taskDefinitions, domain, enableTracing);


			if(mainForm!=null)
			{
				mainForm.GetPages().Add(new ConnectionPage());
				mainForm.GetPages().Add(new ScopePage());
				mainForm.GetPages().Add(new OptionsPage());
				mainForm.GetPages().Add(new CredentialsPage());
				mainForm.GetPages().Add(new ReviewPage());
				mainForm.GetPages().Add(new SummaryPage());

				// A value of -1 means no /PARENT= argument matched, so the form runs its own
				// message loop. Otherwise it is shown modally with the parent handle as owner. It
				// is disposed here because ShowDialog does not dispose the form.
				if (tWindowHandle == -1)
				{
					Application.Run(mainForm);
				}
				else
				{
					IntPtr parentWindowPtr = new IntPtr(tWindowHandle);
					using (WindowHandleHolder wrapper = new WindowHandleHolder())
					{
						wrapper.SetHandle(parentWindowPtr);
						mainForm.ShowDialog(wrapper);
						mainForm.Dispose();
					}
				}
			}
		}
		else {
			MessageBox.Show(MessageTexts.GetLicenseNotFoundMessage(), MessageTexts.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}

	/// <summary>
	/// Presents a raw handle as an IWin32Window so ShowDialog can use it as the owner. The first
	/// Dispose passes the handle to kernel32 CloseHandle and then zeroes it.
	/// </summary>
	private sealed class WindowHandleHolder : IWin32Window, IDisposable
	{
		[DllImport("Kernel32", EntryPoint = "CloseHandle")]
		private static extern bool CloseHandle(IntPtr hObject);

		/// <summary>
		/// Becomes true after the first Dispose, so any later call skips CloseHandle.
		/// </summary>
		private bool closeHandleAtDisposing;
		private IntPtr handle;

		public IntPtr Handle
		{
			get
			{
				return handle;
			}
		}

		public void SetHandle(IntPtr handle)
		{
			this.handle = handle;
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!closeHandleAtDisposing )
			{
				CloseHandle(handle);
				handle = System.IntPtr.Zero;
				closeHandleAtDisposing = true;
			}
		}
	}

	/// <summary>
	/// Only traces the exception. The second trace line logs e.IsTerminating, which shows whether
	/// the runtime is ending the process.
	/// </summary>
	static void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
	{
		Trace.TraceError(("Unhandled exception from application:" + sender.ToString() + System.Environment.NewLine + e.ExceptionObject.ToString()));
		Trace.TraceInformation(e.IsTerminating.ToString());
	}

	/// <summary>
	/// Returns true only when the run should stop. Scope-item runs and audit mode take no lock.
	/// Otherwise, data analysis and incremental collection call TryMakeSingleInstance with an
	/// infinite timeout, and other collection types call MakeSingleInstance with a zero timeout. An
	/// OperationAlreadyExecutingException from either call returns true; any other exception
	/// propagates to Main's catch.
	/// </summary>
	static bool PrepareApplyMode(AdArguments commandLineArguments)
	{
		bool bRet;
		if (commandLineArguments.ScopeItemId != System.Guid.Empty || commandLineArguments.IsAuditMode)
		{
			bRet = false;
		}
		else
		{
			try
			{
				// The lock name includes both ContainerId and AuditSystemId, so runs for a
				// different container or audit system use a different name.
				singleInstance = new SingleInstance((string.Format("MainFrameApplication:{0}:{1}", commandLineArguments.ContainerId, commandLineArguments.AuditSystemId)));
				if (commandLineArguments.DataCollectionType == DataCollectionType.DataAnalysis || commandLineArguments.DataCollectionType == DataCollectionType.IncrementalDataCollection)
				{
					singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
				}
				else
				{
					singleInstance.MakeSingleInstance(TimeSpan.Zero);
				}
			}
			catch (OperationAlreadyExecutingException)
			{
				return true;
			}
			bRet = false;
		}
		return bRet;
	}
}

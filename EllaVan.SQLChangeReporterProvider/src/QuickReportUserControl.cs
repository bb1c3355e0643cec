/*
 * A Windows Forms control that builds a change report for one SQL server between two snapshots
 * picked by date and time. Initialize gets the session provider and shows one of three layouts
 * depending on how many stored sessions exist. Both the Run button and the link open one HTML/XML
 * menu, and iddFLag decides whether a menu choice regenerates the report or opens an existing
 * file. A report run aligns the pickers and picks the nearest snapshots, then prepares a report
 * runner. It then starts a reporting thread and a progress thread, and both marshal their UI
 * updates back through Invoke. The session keeper is static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;

using EllaVanLib;
using SQLCRLib;
using EllaVan.ChangeReporterConfigurator;
using sessioninterfaces;

using SQLCRLib.ServerSessions;
using SQLCRLib.ServerSessions.Version1;
using EllaVanLib.SharedMemory;
using ReportContentType = SQLCRLib.ReportContentType;
using ReportResultType = SQLCRLib.ServerSessions.Version1.ReportResultType;

namespace EllaVan.SQLChangeReporterProvider
{
	// The configurator type: inside the namespace, the bare name would find the namespace EllaVan.ChangeReporterConfigurator first.
	using ChangeReporterConfigurator = EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator;

	/// <summary>
	/// Summary description for QuickReportUserControl.
	/// </summary>
	public class QuickReportUserControl : System.Windows.Forms.UserControl, EllaVan.ChangeReporterConfigurator.IQuickReportControl
	{		
		/// <summary>
		/// Set by Initialize; every path lookup and provider call reads it, so Initialize must run
		/// before any other member.
		/// </summary>
		ProviderReference providerReference;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.PictureBox _Picture_Box;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label BusyStatusLabel;
		private System.Windows.Forms.ProgressBar TimeProgressBar;
		private System.Windows.Forms.Label selectSQLServerLabel;
		private System.Windows.Forms.LinkLabel linkLabel5;
		private System.Windows.Forms.Label RestoreWithLabel;
		private System.Windows.Forms.Button RunButton;
		private System.Windows.Forms.Button CancelButton;
		private System.Windows.Forms.DateTimePicker StartDate;
		private System.Windows.Forms.DateTimePicker EndDate;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label TimeEventLabel;
		private System.Windows.Forms.DateTimePicker StartTime;
		private System.Windows.Forms.DateTimePicker EndTime;
		private System.Windows.Forms.ComboBox SQLServerComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label BackupEventTimeLabel;
		private System.Windows.Forms.ComboBox OnlyOrExcpComboBox;
		private System.Windows.Forms.Label label8;
		/// <summary>
		/// One menu serves both the Run button and the link label; only iddFLag, set by the handler
		/// that opened it, tells the menu items apart.
		/// </summary>
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip_runButton;
		private System.Windows.Forms.ToolStripMenuItem htmlToolStrip;
		private System.Windows.Forms.ToolStripMenuItem xmlToolStrip;

		/// <summary>
		/// True when the menu was opened from the Run button, so the choice always regenerates;
		/// false when opened from the link, so an existing report file is opened instead.
		/// </summary>
		bool iddFLag = true;

		/// <summary>
		/// DELEGATE FOR THREADS
		/// </summary>
		/// <param name="rasr"></param>
		delegate void _delegSessionReportResult(ReportResultEventArgs rasr);
		/// <summary>
		/// DELEGATE FOR PROGRESSBAR
		/// </summary>
		/// <param name="_percCompleted"></param>
		delegate void _delegPercCompleted(int _percCompleted, string _reportingState, int _pb_min, int _pb_max, string pbStyle_obj);

		/// <summary>
		/// Reporting Thread Declaration
		/// </summary>
		internal Thread ReportingThread;
		/// <summary>
		/// Progressbar Thread Declaration
		/// </summary>
		internal Thread PBThread;
		/// <summary>
		/// General Session Storage
		/// </summary>
		static ServerSessionKeeper g_sessionKeeper;
		/// <summary>
		/// Session Provider
		/// </summary>
		IChangeReporterSessionProvider _sessProvider;
		/// <summary>
		/// Session Report Runner
		/// </summary>
		IChangeReporterSessionReportRunner _sessReportRunner;

		/// <summary>
		/// Constructor CTor
		/// </summary>
		public QuickReportUserControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.Dock = DockStyle.Fill;

			// The designer sets ImageAlign to MiddleRight, so this image sits at the right edge of
			// the button text.
			RunButton.Image = (Image)Funcs.GetTriangleBitmap();
			
		}

		#region IQuickReportControl Members

		/// <summary>
		/// Set by the menu item before RunReportViewer; it chooses the file extension in
		/// _GetReportName and the result type handed to the runner, so changing it changes
		/// _reportFullFileName.
		/// </summary>
		ReportResultType m_reportResultType = ReportResultType.HTML;

		/// <summary>
		/// Initialization
		/// </summary>
		/// <param name="providerReference"></param>
		public void Initialize(ProviderReference providerReference)
		{
			this.providerReference = providerReference;
			// Any failure from the provider or from filling the form shows an error box and leaves
			// the controls as the designer set them.
			try
			{
				_sessProvider = providerReference.ProviderInterfaces.Provider.InitializeSessionProvider(providerReference);
				FillFormFromSessionList();
			}
			catch(Exception exception)
			{
				ErrorHandlerHelper.ErrorBox( ResourcesEx.CannotOpenDialogMessage, exception, this);
			}
		}

		void FillFormFromSessionList()
		{
			// Must come first: the loop below reads RepositoryPath from the keeper.
			InitializeSessionKeeper();

			string sqlServerName = null;
			int nSessionCount = 0;
			foreach (string serverName in SqlSnapshotFunction.GetExistingServers(g_sessionKeeper.RepositoryPath, providerReference.ManagedObjectName, EditionType.Standard))
			{
				sqlServerName = serverName;
				nSessionCount += g_sessionKeeper.Get(providerReference.ManagedObjectName, sqlServerName).Count;
				// The count is summed across servers and the loop stops once it passes one,
				// because only 0, 1 or more matters below. Example: server A with 1 session and
				// server B with 3 gives 1, then 4, then break.
				if (nSessionCount > 1)
				{
					break;
				}
			}

			// Zero sessions hides the report controls and shows label6; exactly one shows
			// BackupEventTimeLabel instead; two or more fill the combobox, seed the pickers and
			// show the report controls.
			switch (nSessionCount)
			{
				case 0:
					EnableNoSqlServersComponents(true, 1);
					break;

				case 1:
					EnableNoSqlServersComponents(true, 2);
					break;
				default:
					FillAndDisplayServersCombobox();

					InitializeDatetimePickersValues();

					EnableNoSqlServersComponents(false, 0);
					break;
			}
		}

		#region FillFormFromSessionList

		#region FillAndDisplayServersCombobox

		void FillAndDisplayServersCombobox()
		{

			string StoreDataPath = ((ChangeReporterConfigurator)providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
			List<string> serverNames = SQLCRLib.SqlSnapshotFunction.GetExistingServers(StoreDataPath, providerReference.ManagedObjectName, SQLCRLib.EditionType.Standard);

			// fill all existing servers to difference report cbox
			SQLServerComboBox.Items.Clear();

			foreach (string sqlServerName in serverNames)
			{
				SQLServerComboBox.Items.Add(sqlServerName);
			}

			if (SQLServerComboBox.Items.Count > 0)
			{
				// Selecting the first server keeps SelectedItem non-null for the snapshot lookups,
				// which call SelectedItem.ToString().
				SQLServerComboBox.SelectedIndex = 0;
			}

			// Index 0 maps to ReportContentType.ALL in PrepareReport.
			OnlyOrExcpComboBox.SelectedIndex = 0;
		}

		#endregion

		#region InitializeSessionKeeper

		void InitializeSessionKeeper()
		{
			// Created once per process from the first instance's StoreDataPath; later instances
			// reuse it as is.
			if (g_sessionKeeper == null)
			{
				var storeDataPath = ((ChangeReporterConfigurator)providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
				g_sessionKeeper = new ServerSessionKeeper(storeDataPath, SQLCRLib.EditionType.Standard);
			}
		}

		#endregion

		#region EnableNoSqlServersComponents

		void EnableNoSqlServersComponents(bool isReporting, int nNoSessionLabelDisplay)
		{
			// The flag is inverted at once, so passing true hides the report controls. Example:
			// (true, 1) gives false here, so label6 is shown, BackupEventTimeLabel is hidden and
			// all controls below are hidden. (false, 0) hides both labels and shows the rest.
			isReporting = !isReporting;

			if (!isReporting)
			{
				// nNoSessionLabelDisplay only matters when the caller passed true; other values
				// leave both labels as they were.
				if (nNoSessionLabelDisplay == 1)
				{
					label6.Visible = !isReporting;
					BackupEventTimeLabel.Visible = isReporting;
				}
				else if (nNoSessionLabelDisplay == 2)
				{
					label6.Visible = isReporting;
					BackupEventTimeLabel.Visible = !isReporting;
				}
			}
			else
			{
				label6.Visible = !isReporting;
				BackupEventTimeLabel.Visible = !isReporting;
			}

			BusyStatusLabel.Visible = isReporting;
			TimeProgressBar.Visible = isReporting;
			selectSQLServerLabel.Visible = isReporting;
			linkLabel5.Visible = isReporting;
			RestoreWithLabel.Visible = isReporting;
			RunButton.Visible = isReporting;
			CancelButton.Visible = isReporting;
			StartDate.Visible = isReporting;
			EndDate.Visible = isReporting;
			label2.Visible = isReporting;
			label3.Visible = isReporting;
			TimeEventLabel.Visible = isReporting;
			StartTime.Visible = isReporting;
			EndTime.Visible = isReporting;
			SQLServerComboBox.Visible = isReporting;
			label5.Visible = isReporting;
			OnlyOrExcpComboBox.Visible = isReporting;
			label8.Visible = isReporting;

		}

		#endregion

		#region InitializeDatetimePickersValues

		void InitializeDatetimePickersValues()
		{
			var storeDataPath = ((ChangeReporterConfigurator)providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
			
			// Items[0] throws if the combobox is empty; only the first server's sessions seed the
			// pickers.
			List<ServerSession> listOfServerNames = g_sessionKeeper.Get(providerReference.ManagedObjectName, SQLServerComboBox.Items[0].ToString());
			
			// With fewer than two sessions for that server the pickers keep their current values.
			if (listOfServerNames.Count >= 2)
			{
				// Date and time pickers get the same value; AlignStartTime and AlignEndTime later
				// take only the date part from the date picker and only the time part from the
				// time picker.
				StartDate.Value = listOfServerNames[listOfServerNames.Count - 2].StartTime.ToLocalTime();
				StartTime.Value = listOfServerNames[listOfServerNames.Count - 2].StartTime.ToLocalTime();
				EndDate.Value = listOfServerNames[listOfServerNames.Count - 1].StartTime.ToLocalTime();
				EndTime.Value = listOfServerNames[listOfServerNames.Count - 1].StartTime.ToLocalTime();
			}
		}

		#endregion
		#endregion

		#region Datetimepickers

		#region _GetSessionFrom

		/// <summary>
		/// Returns the latest snapshot at or before StartDate (in UTC), else the earliest one if it
		/// lies before EndDate, else null. Example: snapshots at 10:00, 12:00 and 14:00 with start
		/// 13:00 give 12:00; start 09:00 and end 11:00 give 10:00.
		/// </summary>
		IChangeReporterSession _GetSessionFrom()
		{
			one_session session = new one_session();

			CompList compList = new CompList();
			CompList.Computer computer = new CompList.Computer();
			computer.Name = SQLServerComboBox.SelectedItem.ToString();
			compList.ComputerList.Add(computer);
			compList.SelectServer = computer.Name;

			var storeDataPath = ((ChangeReporterConfigurator)providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
			compList.PathManagedObject = Funcs.GetChangesMOPath(storeDataPath, providerReference.ManagedObjectName);
			session.ProviderInnerObject = compList;

			string fileName;
			var dumpDir = SqlSnapshotFunction.GetDumpDir(storeDataPath, providerReference.ManagedObjectName, SQLServerComboBox.SelectedItem.ToString());
			var dtGens = SqlSnapshotFunction.GetAvailableSnapshotsByMO(storeDataPath, providerReference.ManagedObjectName, SQLServerComboBox.SelectedItem.ToString());
			// Ascending order lets the backward scan stop at the latest qualifying snapshot.
			dtGens.Sort();
			for (int i = dtGens.Count - 1; i >= 0; i--)
			{
				if (dtGens[i] <= StartDate.Value.ToUniversalTime())
				{
					session.DateTimeGenerated = dtGens[i];
					fileName = SqlSnapshotFunction.ConstructFileName(session.DateTimeGenerated);
					compList.SelectDump = Funcs.Combine(dumpDir, fileName);
					return session;
				}
			}
			// With no snapshots dtGens[0] throws; Run catches that and shows the DatesNotFall
			// message.
			if (dtGens[0] < EndDate.Value.ToUniversalTime())
			{
				session.DateTimeGenerated = dtGens[0];
				fileName = SqlSnapshotFunction.ConstructFileName(session.DateTimeGenerated);
				compList.SelectDump = Funcs.Combine(dumpDir, fileName);
				return session;
			}
			return null;
		}

		#endregion

		#region AlignStartTime

		void AlignStartTime()
		{
			// Keeps the date of StartDate and takes seconds, minutes and hours from StartTime;
			// milliseconds end at zero. Example: StartDate at 09:17:42.500 and StartTime at
			// 14:30:05 give the same day at 14:30:05.
			DateTime dtNew = this.StartDate.Value;
			DateTime dtNew2 = this.StartTime.Value;
			dtNew = dtNew.AddHours(-(dtNew.Hour));
			dtNew = dtNew.AddMilliseconds(-(dtNew.Millisecond));
			dtNew = dtNew.AddSeconds(-(dtNew.Second));
			dtNew = dtNew.AddMinutes(-(dtNew.Minute));
			dtNew = dtNew.AddSeconds(dtNew2.Second);
			dtNew = dtNew.AddMinutes(dtNew2.Minute);
			dtNew = dtNew.AddHours(dtNew2.Hour);
			StartDate.Value = dtNew;
		}

		#endregion

		#region _GetSessionTo

		/// <summary>
		/// Mirror of _GetSessionFrom: the earliest snapshot at or after EndDate, else the latest
		/// one if it lies after StartDate, else null. Example: snapshots at 10:00, 12:00 and 14:00
		/// with end 13:00 give 14:00; end 15:00 and start 11:00 give 14:00.
		/// </summary>
		IChangeReporterSession _GetSessionTo()
		{
			one_session session = new one_session();

			CompList compList = new CompList();
			CompList.Computer computer = new CompList.Computer();
			computer.Name = SQLServerComboBox.SelectedItem.ToString();
			compList.ComputerList.Add(computer);
			compList.SelectServer = computer.Name;

			var storeDataPath = ((ChangeReporterConfigurator)providerReference.ChangeReporterConfigurator).Configuration.Settings.RepositorySettings.StoreDataPath;
			compList.PathManagedObject = Funcs.GetChangesMOPath(storeDataPath, providerReference.ManagedObjectName);
			session.ProviderInnerObject = compList;

			string fileName;
			var dumpDir = SqlSnapshotFunction.GetDumpDir(storeDataPath, providerReference.ManagedObjectName, SQLServerComboBox.SelectedItem.ToString());
			var dtGens = SqlSnapshotFunction.GetAvailableSnapshotsByMO(storeDataPath, providerReference.ManagedObjectName, SQLServerComboBox.SelectedItem.ToString());
			dtGens.Sort();
			for (int i = 0; i < dtGens.Count; i++)
			{
				if (dtGens[i] >= EndDate.Value.ToUniversalTime())
				{
					session.DateTimeGenerated = dtGens[i];
					fileName = SqlSnapshotFunction.ConstructFileName(session.DateTimeGenerated);
					compList.SelectDump = Funcs.Combine(dumpDir, fileName);
					return session;
				}
			}
			// With no snapshots the index is -1 and this throws, which Run turns into the same
			// message.
			if (dtGens[dtGens.Count - 1] > StartDate.Value.ToUniversalTime())
			{
				session.DateTimeGenerated = dtGens[dtGens.Count - 1];
				fileName = SqlSnapshotFunction.ConstructFileName(session.DateTimeGenerated);
				compList.SelectDump = Funcs.Combine(dumpDir, fileName);
				return session;
			}
			return null;
		}

		#endregion

		#region AlignEndTime

		void AlignEndTime()
		{
			// Same merge as AlignStartTime, applied to EndDate and EndTime.
			DateTime dtNew = this.EndDate.Value;
			DateTime dtNew2 = this.EndTime.Value;
			dtNew = dtNew.AddHours(-(dtNew.Hour));
			dtNew = dtNew.AddMilliseconds(-(dtNew.Millisecond));
			dtNew = dtNew.AddSeconds(-(dtNew.Second));
			dtNew = dtNew.AddMinutes(-(dtNew.Minute));
			dtNew = dtNew.AddSeconds(dtNew2.Second);
			dtNew = dtNew.AddMinutes(dtNew2.Minute);
			dtNew = dtNew.AddHours(dtNew2.Hour);
			EndDate.Value = dtNew;
		}


		#endregion

		#endregion

		#region RunButton_Click

		private void RunButton_Click(object sender, EventArgs e)
		{
			// Forces regeneration whichever format is then chosen.
			iddFLag = true;
			contextMenuStrip_runButton.Show(this, new System.Drawing.Point(RunButton.Left, RunButton.Bottom));
		}

		#endregion

		#region Run

		/// <summary>
		/// Runs on the UI thread and reads and writes controls directly. dfrom and dto start at
		/// MinValue and MaxValue and stay so unless DefineReportPeriod replaces them.
		/// </summary>
		private void Run()
		{
			IChangeReporterSession ssFrom = null;
			IChangeReporterSession ssTo = null;
			DateTime dfrom = DateTime.MinValue;
			DateTime dto = DateTime.MaxValue;

			// reset progressbar
			TimeProgressBar.Value = TimeProgressBar.Minimum;

			try 
			{	
				// Alignment must come before the lookups, which read StartDate and EndDate.
				AlignStartTime();
				AlignEndTime();
				//define sqL server and snapshot folder
				ssFrom = _GetSessionFrom();
				ssTo = _GetSessionTo();

				// A missing session, identical snapshots or a From snapshot later than the To
				// snapshot are rejected, and any exception from aligning or lookup ends in the same
				// message.
				if (ssFrom == null || ssTo == null || ssFrom.DateTimeGenerated == ssTo.DateTimeGenerated || ssFrom.DateTimeGenerated > ssTo.DateTimeGenerated)
				{
					throw new ArgumentException();
				}
			}
			catch
			{
				MessageBox.Show(this, ResourcesEx.DatesNotFall, ResourcesEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Must run before the threads start, because ReportingVoidForThread uses the
				// runner it creates.
				PrepareReport(ssFrom, ssTo, dfrom, dto);

				// prepare and start reporting
				PBThread = null;
				ReportingThread = null;

				BusyStatusLabel.Show();
				try
				{
					PBThread = new Thread(RunPBListener);
					ReportingThread = new Thread(ReportingVoidForThread);

					// Static flag shared with ReportGenerator; _ActionsWhenGeneratingFinished
					// clears it.
					ReportGenerator.Check_Progress_and_Status = true;
					BusyStatusLabel.Text = ResourcesEx.ReportProgressLabelText_FormShown;
					RunButton.Enabled = false;
					CancelButton.Enabled = true;
					linkLabel5.Enabled = false;

					// The reporting thread starts first, then the progress listener.
					ReportingThread.Start();
					PBThread.Start();
				}
				catch
				{
					// If creating or starting a thread throws, the buttons and status label go
					// back to their idle state.
					RunButton.Enabled = true;
					CancelButton.Enabled = false;
					BusyStatusLabel.Hide();
				}
			}
			catch{}
			finally { Cursor.Current = Cursors.Default;	}
		}

		#region PrepareReport

		void DefineReportPeriod(IChangeReporterSession ssFrom, IChangeReporterSession ssTo, ref DateTime dfrom, ref DateTime dto)
		{
			// If either picker differs from its chosen snapshot time, the report period becomes
			// the picker values in UTC; if both match exactly, the values Run passed in are kept.
			if (EndDate.Value != ssTo.DateTimeGenerated || ssFrom.DateTimeGenerated != StartDate.Value)
			{
				dfrom = StartDate.Value.ToUniversalTime();
				dto = EndDate.Value.ToUniversalTime();
			}
		}

		void PrepareReport(IChangeReporterSession ssFrom, IChangeReporterSession ssTo, DateTime dfrom, DateTime dto)
		{
			// dfrom and dto are value parameters here, so the ref call changes only the copies
			// passed to the runner.
			DefineReportPeriod(ssFrom, ssTo, ref dfrom, ref dto);

			// create new report runner
			_sessReportRunner = providerReference.ProviderInterfaces.Provider.InitializeSessionReportRunner(providerReference);
			// A new runner is made for every run. The output path is read now, from the aligned
			// pickers and the current result type. Combobox index 0 gives ReportContentType.ALL,
			// any other index ONLY.
			_sessReportRunner.Initialize(ssFrom, ssTo, _reportFullFileName, dfrom, dto, new SQLCRLib.SessionReportRunnerInnerData(m_reportResultType, OnlyOrExcpComboBox.SelectedIndex == 0 ? ReportContentType.ALL : ReportContentType.ONLY));
		}

		#endregion

		private void CancelButton_Click(object sender, EventArgs e)
		{
			try
			{
				// The reporting thread is aborted first, so its own completion call is not
				// reached; this handler raises the unsuccessful completion itself. If no run has
				// started, the null threads throw and the error box is shown.
				ReportingThread.Abort();
				Shared_Methods.Kill_Session_Process(eSessionProvider.SQL);

				PBThread.Abort();
				_sessReportRunner.Stop();

				// Called on the UI thread, so the restore runs directly and then an existing
				// report file is opened.
				ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false));

				PBThread = null;
				ReportingThread = null;
			}
			catch(Exception exception)
			{
				ErrorHandlerHelper.ErrorBox( ResourcesEx.CannotRunCommandMessage, exception, this);
			}
		}

		#region RunReportViewer

		void RunReportViewer()
		{
			// Regenerates when opened from the Run button or when no file exists at the current
			// path; that path is built from the picker values as they stand, before Run aligns
			// them. Example: link, then XML, with a matching .xml file present opens it without
			// running.
			if (iddFLag || !File.Exists(_reportFullFileName))
			{
				Run();
				return;
			}

			try
			{
				Reporting.ReportViewApplicationRun(_reportFullFileName);
			}
			catch (Exception exception)
			{
				ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, exception, this);
			}
		}

		#endregion

		#region _GetReportName

		string _GetReportName()
		{
			// If ConstructFileName throws, the name falls back to the session resource text plus
			// the extension.
			string fileExtension = m_reportResultType == ReportResultType.HTML ? ResourcesEx.ReportExtHTML : ResourcesEx.ReportExtXML;
			string tmpFileName = ResourcesEx.Session + fileExtension;

			try
			{
				tmpFileName = String.Format("{0}-{1}", AD_Utils.ConstructFileName(StartDate.Value), AD_Utils.ConstructFileName(EndDate.Value)) + fileExtension;
			}
			catch
			{}

			// Characters that Windows forbids in file names are removed.
			tmpFileName = tmpFileName.Replace(":", "");
			tmpFileName = tmpFileName.Replace(@"\", "");

			tmpFileName = tmpFileName.Replace("\t", "");
			tmpFileName = tmpFileName.Replace("/", "");
			tmpFileName = tmpFileName.Replace("\n", "");

			tmpFileName = tmpFileName.Replace("*", "");
			tmpFileName = tmpFileName.Replace("?", "");
			tmpFileName = tmpFileName.Replace("<", "");
			tmpFileName = tmpFileName.Replace(">", "");
			tmpFileName = tmpFileName.Replace("|", "");

			return tmpFileName;
		}

		#endregion

		string _reportFullFileName
		{
			get
			{
				// Rebuilt on every read, so it follows the current pickers and result type.
				string reportPath = Funcs.Combine(ConfigurationSettings.EllaVanChangeReporterReportFolderPath, ProviderReference.ProviderName);
				reportPath = Funcs.Combine(reportPath, ProviderReference.ManagedObjectName);
				reportPath = Funcs.Combine(reportPath, _GetReportName());

				return reportPath;
			}
		}

		#endregion

		#region Property

		public ProviderReference ProviderReference
		{
			get { return providerReference; }
		}

		#endregion

		#region Threads

		/// <summary>
		/// Runs on PBThread with its own ReportGenerator, whose PercentCompletedChanged events
		/// drive the progress bar.
		/// </summary>
		public void RunPBListener()
		{
			ReportGenerator reportGeneratorForPB = new ReportGenerator();
			reportGeneratorForPB.FrequencyOfQueryToPB = 0;
			reportGeneratorForPB.pbar_values = Shared_Methods.GetProviderVariable(eSessionProvider.SQL);

			reportGeneratorForPB.PercentCompletedChanged +=
				(object sender, PercentCompletedEventArgs e) =>
				{
					// Invoke is synchronous, so this thread waits until the UI has applied each
					// update.
					if (this.InvokeRequired)
					{
						_delegPercCompleted _delPercCompleted = new _delegPercCompleted(_PercCompleted);
						this.Invoke(_delPercCompleted, new object[] { e.PercentCompleted, e.Status, e.PB_min, e.PB_max, e.pbStyle });
					}
					else
					{
						// On the UI thread the event's status, range and style are replaced with
						// the init text, 0 to 100, and an empty style.
						_PercCompleted(e.PercentCompleted, ResourcesEx.ReportProgressLabelText_Init, 0, 100, string.Empty);
					}
				};

			reportGeneratorForPB.Progressed_Reporting();
		}

		/// <summary>
		/// Runs on ReportingThread; success raises a successful completion.
		/// </summary>
		public void ReportingVoidForThread()
		{
			try
			{
				// If Run throws, the completion is raised as unsuccessful; an abort from Cancel
				// raises none here.
				_sessReportRunner.Run();

				ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(true));
			}
			catch (ThreadAbortException) {}
			catch { try { ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false)); } catch { } }
		}

		#endregion

		

		#region ActionsWhenGeneratingFinished

		/// <summary>
		/// Updates the form when report generation ends and opens the report
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="rasEventArgs"></param>
		public void ActionsWhenGeneratingFinished (object sender, ReportResultEventArgs rasEventArgs)
		{
			// The control restore is marshalled to the UI thread and waits there. The report file
			// is then opened on the calling thread, which on a normal finish is the reporting
			// thread.
			if (this.InvokeRequired)
			{
				_delegSessionReportResult _delSessRspResult = new _delegSessionReportResult(_ActionsWhenGeneratingFinished);
				this.Invoke(_delSessRspResult, new object[] {rasEventArgs });
			}
			else
			{
				_ActionsWhenGeneratingFinished(rasEventArgs);
			}


			try
			{
				if (File.Exists(_reportFullFileName))
					Reporting.ReportViewApplicationRun(_reportFullFileName);
			}
			catch (Exception exception)
			{
				ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, exception, this);
			}
		}

		#endregion

		#region _ActionsWhenGeneratingFinished

		/// <summary>
		/// Restores the controls after report generation
		/// </summary>
		/// <param name="_rasargs"></param>
		void _ActionsWhenGeneratingFinished(ReportResultEventArgs _rasargs)
		{
			// Requires _sessReportRunner set by PrepareReport. CancelButton ends disabled because
			// it mirrors RunButton.
			ReportGenerator.Check_Progress_and_Status = false;
		
			BusyStatusLabel.Text = (_rasargs.isxod) ? ResourcesEx.ReportProgressLabelText_Finished : ResourcesEx.ReportProgressLabelText_NotFinished;

			Cursor.Current = Cursors.Default;
			RunButton.Enabled = true;
			linkLabel5.Enabled = true;
			CancelButton.Enabled = !RunButton.Enabled;
			BusyStatusLabel.Hide();

			// The runner's error text is shown only for the two error statuses.
			if(_sessReportRunner.Status == SessionReportRunnerStatus.NotFinishedWithError || _sessReportRunner.Status == SessionReportRunnerStatus.FinishedWithError)
				MessageBox.Show(this, _sessReportRunner.errorText, ResourcesEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

			// Returns the bar to Blocks at its minimum, ready for the next run.
			TimeProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
			TimeProgressBar.Value = TimeProgressBar.Minimum;
			TimeProgressBar.Refresh();
		}

		#endregion

		#region _PercCompleted

		void _PercCompleted(int _percCompleted, string _reportingState, int _pb_min, int _pb_max, string _pbstyle)
		{
			// Minimum and Maximum are set before Value so the value is checked against the new
			// range; WinForms throws if it lies outside.
			ProgressBarStyle pbStyle = SharedMemoryClass.GetPbStyle(_pbstyle);
			TimeProgressBar.Style = pbStyle;
			TimeProgressBar.Minimum = _pb_min;
			TimeProgressBar.Maximum = _pb_max;

			// Set Cur Value
			TimeProgressBar.Value = _percCompleted;

			// Set Label Text
			BusyStatusLabel.Text = (String.IsNullOrEmpty(_reportingState.Trim())) ? ResourcesEx.ReportProgressLabelText_FormShown : _reportingState;
		}

		#endregion
		#endregion

		private void htmlToolStrip_Click(object sender, EventArgs e)
		{
			// Sets the format before RunReportViewer so the file name and runner use it.
			m_reportResultType = ReportResultType.HTML;
			RunReportViewer();
		}

		private void xmlToolStrip_Click(object sender, EventArgs e)
		{
			m_reportResultType = ReportResultType.XML;
			RunReportViewer();
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposes the designer container, which holds the context menu.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout: CancelButton starts disabled and label6 and BackupEventTimeLabel start
		/// hidden. The order of the OnlyOrExcpComboBox items fixes the index PrepareReport reads.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuickReportUserControl));
			this.label7 = new System.Windows.Forms.Label();
			this._Picture_Box = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.BusyStatusLabel = new System.Windows.Forms.Label();
			this.TimeProgressBar = new System.Windows.Forms.ProgressBar();
			this.selectSQLServerLabel = new System.Windows.Forms.Label();
			this.linkLabel5 = new System.Windows.Forms.LinkLabel();
			this.RestoreWithLabel = new System.Windows.Forms.Label();
			this.CancelButton = new System.Windows.Forms.Button();
			this.RunButton = new System.Windows.Forms.Button();
			this.StartDate = new System.Windows.Forms.DateTimePicker();
			this.EndDate = new System.Windows.Forms.DateTimePicker();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.TimeEventLabel = new System.Windows.Forms.Label();
			this.StartTime = new System.Windows.Forms.DateTimePicker();
			this.EndTime = new System.Windows.Forms.DateTimePicker();
			this.SQLServerComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.BackupEventTimeLabel = new System.Windows.Forms.Label();
			this.OnlyOrExcpComboBox = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.contextMenuStrip_runButton = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.htmlToolStrip = new System.Windows.Forms.ToolStripMenuItem();
			this.xmlToolStrip = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this._Picture_Box)).BeginInit();
			this.contextMenuStrip_runButton.SuspendLayout();
			this.SuspendLayout();
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Font = new System.Drawing.Font("Tahoma", 12.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.label7.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.label7.Location = new System.Drawing.Point(70, 43);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(89, 21);
			this.label7.TabIndex = 108;
			this.label7.Text = "SQL Report";
			// 
			// _Picture_Box
			// 
			this._Picture_Box.Image = ((System.Drawing.Image)(resources.GetObject("_Picture_Box.Image")));
			this._Picture_Box.Location = new System.Drawing.Point(16, 29);
			this._Picture_Box.Name = "_Picture_Box";
			this._Picture_Box.Size = new System.Drawing.Size(48, 48);
			this._Picture_Box.TabIndex = 107;
			this._Picture_Box.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Location = new System.Drawing.Point(165, 54);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(724, 2);
			this.label1.TabIndex = 110;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// BusyStatusLabel
			// 
			this.BusyStatusLabel.AutoSize = true;
			this.BusyStatusLabel.Font = new System.Drawing.Font("Tahoma", 9.0F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.BusyStatusLabel.ForeColor = System.Drawing.Color.Black;
			this.BusyStatusLabel.Location = new System.Drawing.Point(85, 341);
			this.BusyStatusLabel.Name = "BusyStatusLabel";
			this.BusyStatusLabel.Size = new System.Drawing.Size(0, 15);
			this.BusyStatusLabel.TabIndex = 123;
			this.BusyStatusLabel.Visible = false;
			// 
			// TimeProgressBar
			// 
			this.TimeProgressBar.Location = new System.Drawing.Point(88, 361);
			this.TimeProgressBar.Name = "TimeProgressBar";
			this.TimeProgressBar.Size = new System.Drawing.Size(347, 23);
			this.TimeProgressBar.TabIndex = 122;
			// 
			// selectSQLServerLabel
			// 
			this.selectSQLServerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.selectSQLServerLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.selectSQLServerLabel.Location = new System.Drawing.Point(22, 265);
			this.selectSQLServerLabel.Name = "selectSQLServerLabel";
			this.selectSQLServerLabel.Size = new System.Drawing.Size(867, 2);
			this.selectSQLServerLabel.TabIndex = 120;
			this.selectSQLServerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// linkLabel5
			// 
			this.linkLabel5.AutoSize = true;
			this.linkLabel5.Font = new System.Drawing.Font("Tahoma", 9F);
			this.linkLabel5.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
			this.linkLabel5.Location = new System.Drawing.Point(85, 398);
			this.linkLabel5.Name = "linkLabel5";
			this.linkLabel5.Size = new System.Drawing.Size(67, 15);
			this.linkLabel5.TabIndex = 60;
			this.linkLabel5.TabStop = true;
			this.linkLabel5.Text = "+ Run From";
			this.linkLabel5.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRight5_Click);
			// 
			// RestoreWithLabel
			// 
			this.RestoreWithLabel.AutoSize = true;
			this.RestoreWithLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.RestoreWithLabel.ForeColor = System.Drawing.Color.Black;
			this.RestoreWithLabel.Location = new System.Drawing.Point(85, 282);
			this.RestoreWithLabel.Name = "RestoreWithLabel";
			this.RestoreWithLabel.Size = new System.Drawing.Size(158, 15);
			this.RestoreWithLabel.TabIndex = 118;
			this.RestoreWithLabel.Text = "Select Reporting Option:";
			// 
			// CancelButton
			// 
			this.CancelButton.Enabled = false;
			this.CancelButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.CancelButton.Location = new System.Drawing.Point(355, 315);
			this.CancelButton.Name = "CancelButton";
			this.CancelButton.Size = new System.Drawing.Size(80, 23);
			this.CancelButton.TabIndex = 50;
			this.CancelButton.Text = "Cancel";
			this.CancelButton.UseVisualStyleBackColor = true;
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);

			// 
			// RunButton
			// 
			this.RunButton.Location = new System.Drawing.Point(88, 315);
			this.RunButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.RunButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.RunButton.Name = "RunButton";
			this.RunButton.Size = new System.Drawing.Size(80, 23);
			this.RunButton.TabIndex = 40;
			this.RunButton.Text = "Run";
			this.RunButton.UseVisualStyleBackColor = true;
			this.RunButton.Click += new System.EventHandler(this.RunButton_Click);
			// 
			// StartDate
			// 
			this.StartDate.CustomFormat = "dd/MM/yyyy";
			this.StartDate.Location = new System.Drawing.Point(161, 190);
			this.StartDate.Name = "StartDate";
			this.StartDate.Size = new System.Drawing.Size(274, 20);
			this.StartDate.TabIndex = 20;
			// 
			// EndDate
			// 
			this.EndDate.Location = new System.Drawing.Point(161, 226);
			this.EndDate.Name = "EndDate";
			this.EndDate.Size = new System.Drawing.Size(274, 20);
			this.EndDate.TabIndex = 30;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Tahoma", 9F);
			this.label2.ForeColor = System.Drawing.Color.Black;
			this.label2.Location = new System.Drawing.Point(85, 231);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(24, 15);
			this.label2.TabIndex = 113;
			this.label2.Text = "To:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Tahoma", 9F);
			this.label3.ForeColor = System.Drawing.Color.Black;
			this.label3.Location = new System.Drawing.Point(85, 195);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(38, 15);
			this.label3.TabIndex = 112;
			this.label3.Text = "From:";
			// 
			// TimeEventLabel
			// 
			this.TimeEventLabel.AutoSize = true;
			this.TimeEventLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.TimeEventLabel.ForeColor = System.Drawing.Color.Black;
			this.TimeEventLabel.Location = new System.Drawing.Point(85, 80);
			this.TimeEventLabel.Name = "TimeEventLabel";
			this.TimeEventLabel.Size = new System.Drawing.Size(113, 15);
			this.TimeEventLabel.TabIndex = 111;
			this.TimeEventLabel.Text = "Select Time of Snapshots:";
			// 
			// StartTime
			// 
			this.StartTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.StartTime.Location = new System.Drawing.Point(450, 190);
			this.StartTime.Name = "StartTime";
			this.StartTime.ShowUpDown = true;
			this.StartTime.Size = new System.Drawing.Size(96, 20);
			this.StartTime.TabIndex = 25;
			// 
			// EndTime
			// 
			this.EndTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.EndTime.Location = new System.Drawing.Point(450, 226);
			this.EndTime.Name = "EndTime";
			this.EndTime.ShowUpDown = true;
			this.EndTime.Size = new System.Drawing.Size(96, 20);
			this.EndTime.TabIndex = 35;
			// 
			// SQLServerComboBox
			// 
			this.SQLServerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.SQLServerComboBox.FormattingEnabled = true;
			this.SQLServerComboBox.Location = new System.Drawing.Point(161, 112);
			this.SQLServerComboBox.Name = "SQLServerComboBox";
			this.SQLServerComboBox.Size = new System.Drawing.Size(274, 21);
			this.SQLServerComboBox.TabIndex = 0;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Font = new System.Drawing.Font("Tahoma", 9F);
			this.label5.ForeColor = System.Drawing.Color.Black;
			this.label5.Location = new System.Drawing.Point(85, 114);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(66, 15);
			this.label5.TabIndex = 125;
			this.label5.Text = "SQL Server:";
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Tahoma", 9F);
			this.label6.ForeColor = System.Drawing.Color.Black;
			this.label6.Location = new System.Drawing.Point(71, 66);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(737, 42);
			this.label6.TabIndex = 126;
			this.label6.Text = resources.GetString("label6.Text");
			this.label6.Visible = false;
			// 
			// BackupEventTimeLabel
			// 
			this.BackupEventTimeLabel.Font = new System.Drawing.Font("Tahoma", 9F);
			this.BackupEventTimeLabel.ForeColor = System.Drawing.Color.Black;
			this.BackupEventTimeLabel.Location = new System.Drawing.Point(71, 67);
			this.BackupEventTimeLabel.Name = "BackupEventTimeLabel";
			this.BackupEventTimeLabel.Size = new System.Drawing.Size(737, 41);
			this.BackupEventTimeLabel.TabIndex = 156;
			this.BackupEventTimeLabel.Text = resources.GetString("BackupEventTimeLabel.Text");
			this.BackupEventTimeLabel.Visible = false;
			// 
			// OnlyOrExcpComboBox
			// 
			this.OnlyOrExcpComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.OnlyOrExcpComboBox.FormattingEnabled = true;
			this.OnlyOrExcpComboBox.Items.AddRange(new object[] {
			"Unassigned Files Only",
			"Everything but Unassigned Files"});
			this.OnlyOrExcpComboBox.Location = new System.Drawing.Point(161, 150);
			this.OnlyOrExcpComboBox.Name = "OnlyOrExcpComboBox";
			this.OnlyOrExcpComboBox.Size = new System.Drawing.Size(274, 21);
			this.OnlyOrExcpComboBox.TabIndex = 10;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.label8.ForeColor = System.Drawing.Color.Black;
			this.label8.Location = new System.Drawing.Point(85, 152);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(58, 15);
			this.label8.TabIndex = 169;
			this.label8.Text = "Report Type";
			// 
			// contextMenuStrip_runButton
			// 
			this.contextMenuStrip_runButton.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.htmlToolStrip,
            this.xmlToolStrip});
			this.contextMenuStrip_runButton.Name = "contextMenuStrip1";
			this.contextMenuStrip_runButton.Size = new System.Drawing.Size(136, 48);
			// 
			// htmlToolStrip
			// 
			this.htmlToolStrip.Name = "htmlToolStrip";
			this.htmlToolStrip.Size = new System.Drawing.Size(135, 22);
			this.htmlToolStrip.Text = "&HTML report";
			this.htmlToolStrip.Click += new System.EventHandler(this.htmlToolStrip_Click);
			// 
			// xmlToolStrip
			// 
			this.xmlToolStrip.Name = "xmlToolStrip";
			this.xmlToolStrip.Size = new System.Drawing.Size(135, 22);
			this.xmlToolStrip.Text = "&XML report";
			this.xmlToolStrip.Click += new System.EventHandler(this.xmlToolStrip_Click);
			// 
			// QuickReportUserControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.OnlyOrExcpComboBox);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.BackupEventTimeLabel);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.SQLServerComboBox);
			this.Controls.Add(this.EndTime);
			this.Controls.Add(this.BusyStatusLabel);
			this.Controls.Add(this.StartTime);
			this.Controls.Add(this.TimeProgressBar);
			this.Controls.Add(this.selectSQLServerLabel);
			this.Controls.Add(this.linkLabel5);
			this.Controls.Add(this.RestoreWithLabel);
			this.Controls.Add(this.RunButton);
			this.Controls.Add(this.CancelButton);
			this.Controls.Add(this.StartDate);
			this.Controls.Add(this.EndDate);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.TimeEventLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label7);
			this.Controls.Add(this._Picture_Box);
			this.Name = "QuickReportUserControl";
			this.Size = new System.Drawing.Size(818, 477);
			((System.ComponentModel.ISupportInitialize)(this._Picture_Box)).EndInit();
			this.contextMenuStrip_runButton.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private void linkLabelRight5_Click(object sender, System.EventArgs e)
		{
			// Lets the next menu choice open an existing report instead of regenerating it.
			iddFLag = false;
			contextMenuStrip_runButton.Show(this, new System.Drawing.Point(linkLabel5.Left, linkLabel5.Bottom));
		}
		 #endregion
	}
}

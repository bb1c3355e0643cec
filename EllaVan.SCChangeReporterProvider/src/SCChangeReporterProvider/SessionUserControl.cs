/*
 * Shows the result of one change-reporter session and builds a comparison report between the
 * previous and current session for one chosen computer. Initialize stores both sessions and the
 * provider reference. PrepareData then creates the shared session keeper once and fills the status
 * list and server combo, and UpdateData sets the status and error text. StartReport computes the
 * report path and calls CreateReport, which runs the generator on a worker thread. A second thread
 * polls its progress every 500 ms and opens the report viewer once it ends. The worker's finally
 * block marshals ReportFinished back to the UI thread to reset the buttons and progress bar.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using sessioninterfaces;
using SCMLib;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using EllaVan.ChangeReporterConfigurator;

using System.Collections.Generic;

namespace EllaVan.SCChangeReporterProvider
{
	public class SessionUserControl : UserControl, ISessionControl
	{
		private IChangeReporterSession session;
		private IChangeReporterSession prevSession;
		private ProviderReference providerReference;
		/// <summary>
		/// Static, so it is created by the first instance that runs PrepareData and then reused by
		/// every later instance, with the store path read at that first call.
		/// </summary>
		private static ServerSessionKeeper _sessionKeeper;
        private IComputerList _computerList;
		private Thread _reportThread;
		/// <summary>
		/// Set by StartReport when both sessions and a combo selection exist, and by CreateReport;
		/// the polling thread reads it to find the file to open.
		/// </summary>
		private string ReportPath;
        /// <summary>
        /// Holds the ReportHelper of the running report; the polling thread reads its Percent and
        /// Step.
        /// </summary>
        private IProgressCounter counter;
        /// <summary>
        /// Written by the report thread on abort or failure and shown by ReportFinished in its
        /// message box.
        /// </summary>
        private string _exceptionMessage;

        private IContainer components;
        private Label label4;
        private Label topSeparatorLabel;
        private PictureBox headerPictureBox;
        private PictureBox imAgregatStatus;
        private Label errorDetailCaptionLabel;
        private Label serversCaptionLabel;
        private Label labelAgregatStatus;
        private Label statusCaptionLabel;
        private ListView lvAgregatScanStatus;
        private RichTextBox errorDetailBox;
        private ColumnHeader columnServer;
        private ColumnHeader columnStatus;
        private Label summaryLabel;
        private Label summaryCaptionLabel;
        private Label reportLogCaptionLabel;
        private RichTextBox reportLogBox;
        private Label bottomSeparatorLabel;
        private Button btnCreateReport;
        private Button btnAbortReport;
        private LinkLabel linkViewReport;
        private ProgressBar progressBar1;
        private Label labelScanStatus;
        private Label reportHintLabel;
        private Label serverCaptionLabel;
        private ComboBox cbServers;

		/// <summary>
		/// Called from Initialize before UpdateData.
		/// </summary>
		private void PrepareData()
		{
			EnsureSessionKeeperLocation();
			PopulateData();
		}

		private void EnsureSessionKeeperLocation()
		{
			if (_sessionKeeper == null)
			{
				// The cast to the concrete configurator type throws if another implementation is
				// supplied; Initialize catches that and shows an error box.
				string
					sessionDataLocation =
						((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)providerReference.ChangeReporterConfigurator).Configuration.Settings
							.RepositorySettings.StoreDataPath;
				_sessionKeeper = new ServerSessionKeeper(sessionDataLocation, Globals.Edition);
			}
		}

		/// <summary>
		/// Runs after PopulateData. The status label and icon are refreshed only while an icon is
		/// present.
		/// </summary>
		private void UpdateData()
		{
			label4.Text = GetShortTimeStamp(session);
			errorDetailBox.Text = ProviderStrings.GetText20();
            
			if (imAgregatStatus.Image != null)
			{
				labelAgregatStatus.Text = GetStatusString();
				imAgregatStatus.Image = GetStatusImage();
			}
            if (!String.IsNullOrEmpty(Funcs.TrimEmptyChars(session.ErrorText)))
            {
                reportLogBox.Text = Funcs.TrimEmptyChars(session.ErrorText);
            }
            else
            {
                reportLogBox.Text = ProviderStrings.GetText24();
            }
			// Selecting the first row raises SelectedIndexChanged, which replaces the default text
			// set above with the first computer's error text.
			if (((IComputerList)session.ProviderInnerObject).ComputerList.Count > 0)
				lvAgregatScanStatus.Items[0].Selected = true;
		}

		/// <summary>
		/// Caches the session's computer list in _computerList, which the selection handler and
		/// CreateReport read later.
		/// </summary>
		private void PopulateData()
		{
            
			label4.Text = GetShortTimeStamp(session);
			imAgregatStatus.Image = null;
			labelAgregatStatus.Text = string.Empty;

            _computerList = (IComputerList)session.ProviderInnerObject;

            if (_computerList.ComputerList.Count > 0)
			{
                for (int i = 0; i < _computerList.ComputerList.Count; i++)
				{
					var line = new ListViewItem();
                    line.Text = _computerList.ComputerList[i].Name;
					var statusSubItem = new ListViewItem.ListViewSubItem();
                    // Drops the first two characters of the status enum name; a name shorter than
                    // two characters would throw.
                    statusSubItem.Text = _computerList.ComputerList[i].Status.ToString().Substring(2);
					line.SubItems.Add(statusSubItem);
					lvAgregatScanStatus.Items.Add(line);

					// With no previous session every computer is offered; otherwise only computers
					// whose name (case-insensitive) also appears in the previous session can be
					// reported on.
					if (prevSession == null || GetCompiteterByName(prevSession.ProviderInnerObject as IComputerList, _computerList.ComputerList[i]) != null)
					{
                        cbServers.Items.Add(_computerList.ComputerList[i].Name);
					}
				}
			}
			lvAgregatScanStatus.Visible = true;
            // With no entries SelectedIndex stays -1, and StartReport and CreateReport then skip
            // the report.
            if (cbServers.Items.Count > 0)
            {
                cbServers.SelectedIndex = 0;
            }
            labelAgregatStatus.Text = GetStatusString();
            imAgregatStatus.Image = GetStatusImage();
		}
        

		/// <summary>
		/// Converts the generation time to local time and fills the resource template with four
		/// differently formatted renderings of it.
		/// </summary>
		private string GetShortTimeStamp(IChangeReporterSession session)
		{
			DateTime generated = session.DateTimeGenerated.ToLocalTime();
			return string.Format(ConfigurationResources.GetText29(),
									generated.ToString(StringTable.LookupString(111603911)),
									generated.ToString(StringTable.LookupString(111603920)),
									generated.ToString(StringTable.LookupString(111607591)),
									generated.ToString(StringTable.LookupString(111607608)));
		}

		/// <summary>
		/// Failed and CompletedWithErrors share the error text; any other status yields an empty
		/// string.
		/// </summary>
		private string GetStatusString()
		{
			string status = string.Empty;
			switch (session.Status)
			{
				case SessionStatus.Success:
					status = ResourcesEx.SuccessStatus;
					break;
				case SessionStatus.CompletedWithWarnings:
					status = ResourcesEx.WarningStatus;
					break;
				case SessionStatus.Failed:
					status = ResourcesEx.ErrorStatus;
					break;
				case SessionStatus.CompletedWithErrors:
					status = ResourcesEx.ErrorStatus;
					break;
			}
			return status;
		}

		/// <summary>
		/// Any status not listed keeps the success image.
		/// </summary>
		private Image GetStatusImage()
		{
			Image image = ResourcesEx.Success;
			switch (session.Status)
			{
				case SessionStatus.Success:
					image = ResourcesEx.Success;
					break;
				case SessionStatus.CompletedWithWarnings:
					image = ResourcesEx.Warning;
					break;
				case SessionStatus.Failed:
					image = ResourcesEx.Error;
					break;
				case SessionStatus.CompletedWithErrors:
					image = ResourcesEx.Error;
					break;
			}
			return image;
		}

        /// <summary>
        /// Written by StartReport and by the report thread, and read by the polling thread and
        /// ReportFinished.
        /// </summary>
        private SessionReportRunnerStatus ReportRunnerStatus = SessionReportRunnerStatus.Success;

		/// <summary>
		/// Runs on the UI thread through Invoke from the report thread's finally block. A Failed
		/// status leaves the status text unchanged, but the label is hidden anyway.
		/// </summary>
		private void ReportFinished()
		{
			if (ReportRunnerStatus == SessionReportRunnerStatus.Aborted)
			{
				labelScanStatus.Text = ProviderStrings.GetText23();
			}
			else if (ReportRunnerStatus == SessionReportRunnerStatus.Success)
			{
				labelScanStatus.Text = ProviderStrings.GetText22();
			}
			Cursor.Current = Cursors.Default;
			btnCreateReport.Enabled = true;
			linkViewReport.Enabled = true;
			// The abort button always mirrors the opposite of the create button, so only one of
			// them is enabled.
			btnAbortReport.Enabled = !btnCreateReport.Enabled;
			labelScanStatus.Hide();

			if (ReportRunnerStatus == SessionReportRunnerStatus.Failed || ReportRunnerStatus == SessionReportRunnerStatus.Aborted)
			{
				MessageBox.Show(this, _exceptionMessage, ResourcesEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			progressBar1.Style = ProgressBarStyle.Blocks;
			progressBar1.Value = progressBar1.Minimum;
			progressBar1.Refresh();
		}

		/// <summary>
		/// Adapter that matches by the given computer's name.
		/// </summary>
		private IComputer GetCompiteterByName(IComputerList pList, IComputer obj)
		{
            return GetComputerByName(pList, obj.Name);
        }

        /// <summary>
        /// Returns the first computer whose name equals Name under an ordinal case-insensitive
        /// comparison, or null when none matches.
        /// </summary>
        private static IComputer GetComputerByName(IComputerList pList, string Name)
        {
            
                foreach (IComputer peer in pList.ComputerList)
                {
                    if (string.Equals(peer.Name, Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return peer;
                    }
                }
            
            return null;
        }

		private void btnAbortReport_Click(object sender, EventArgs e)
		{
			AbortReport();
		}

		/// <summary>
		/// Aborting raises ThreadAbortException inside the report thread, whose catch records
		/// Aborted. With no thread yet, the null reference is caught and shown as an error box.
		/// </summary>
		private void AbortReport()
		{
			try
			{
				_reportThread.Abort();
			}
			catch (Exception ex)
			{
				ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
			}
		}

		/// <summary>
		/// isFull comes from the create button (always regenerate); the view link passes false
		/// (regenerate only when the file is missing).
		/// </summary>
		private void StartReport(bool isFull)
		{
            if (prevSession != null && session != null && cbServers.SelectedIndex != -1)
            {
                ReportPath = GetReportPath();
            }
            string reportFile = ReportPath;
            // File.Exists returns false for a null path, so a report with no computed path yet is
            // generated.
            if (isFull || !File.Exists(reportFile))
            {
            
                // Set before CreateReport so that, if CreateReport returns without starting a
                // thread, the isFull check below never sees Success and no viewer opens.
                ReportRunnerStatus = SessionReportRunnerStatus.Running;
                try
                {
                    CreateReport();
                }
                catch { }
            }
            // Reread because CreateReport may have replaced ReportPath.
            reportFile = ReportPath;
			// Waits for the report thread to finish, pushing its progress into the UI, then opens
			// the viewer. A report thread left from an earlier run that has already ended skips
			// the loop.
			var pThread = new Thread(() =>
			                         {
                                         if (_reportThread != null)
                                         {
                                             while (_reportThread.IsAlive)
                                             {
                                                 if (counter != null)
                                                 {
                                                     var action = new MethodInvoker(() =>
                                                                                        {
                                                                                            // Controls belong to the UI thread, hence Invoke.
                                                                                            // Example: with the default Maximum of 100, 100/100
                                                                                            // = 1, so Percent 40 gives a value of 40.
                                                                                            progressBar1.Value = (progressBar1.Maximum/100)*counter.Percent;
                                                                                            labelScanStatus.Text = counter.Step;
                                                                                        });
                                                     Invoke(action);
                                                 }
                                                 Thread.Sleep(500);
                                             }
                                         }
                                         // && binds tighter than ||, so this reads as (isFull and
                                         // Success) or (not isFull and the file exists).
                                         if (isFull && ReportRunnerStatus == SessionReportRunnerStatus.Success || (!isFull && File.Exists(reportFile)))
			                             {
			                                 try
			                                 {
			                                     Reporting.ReportViewApplicationRun(reportFile);
                                             }
                                             catch (Exception ex)
                                             {
                                                 ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
			                                 }
			                             }
			                         });
			pThread.Start();
        }

        /// <summary>
        /// Builds the report file name from the combo text, a separator, the previous and current
        /// session timestamps joined by "_", and an extension, then strips or replaces characters
        /// listed in the string table. Requires prevSession to be non-null; both callers check that
        /// first.
        /// </summary>
        private string SourceName()
        {
            string PackageExtention = StringTable.LookupString(111607603);
            string PackageName = EllaVanLib.AD_Utils.ConstructFileName(prevSession.DateTimeGenerated) + "_" + EllaVanLib.AD_Utils.ConstructFileName(session.DateTimeGenerated);
            string AgregatName = string.Empty;

            AgregatName = cbServers.Text;

            string exceptWildCards = AgregatName + StringTable.LookupString(111607583) + PackageName + PackageExtention;
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607575), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607663), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607655), "_");
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607679), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607671), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607631), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607623), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607647), string.Empty);
            exceptWildCards = exceptWildCards.Replace(StringTable.LookupString(111607639), string.Empty);
            return exceptWildCards;

        }

        /// <summary>
        /// Report location: the report root folder, then the provider name, then the file name from
        /// SourceName.
        /// </summary>
        private string GetReportPath()
        {
            string path = Funcs.Combine(ConfigurationSettings.EllaVanChangeReporterReportFolderPath, providerReference.ProviderName);
            path = Funcs.Combine(path, SourceName());
            return path;
        }

		private void linkViewReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			StartReport(false);
			
		}

		/// <summary>
		/// The row index is used directly as an index into ComputerList, which holds because
		/// PopulateData adds rows in list order. Errors are only traced.
		/// </summary>
		private void lvAgregatScanStatus_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				if (_computerList == null || lvAgregatScanStatus.SelectedIndices.Count == 0)
					return;

				int index = lvAgregatScanStatus.SelectedIndices[0];
				if (string.IsNullOrEmpty(Funcs.TrimEmptyChars(_computerList.ComputerList[index].ErrorText)))
				{
					errorDetailBox.Text = ProviderStrings.GetText24();
				}
				else
				{
					errorDetailBox.Text = Funcs.TrimEmptyChars(_computerList.ComputerList[index].ErrorText);
				}
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo(StringTable.LookupString(111607727), ex);
			}
		}

		private void errorDetailBox_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			Process.Start(e.LinkText);
		}

		/// <summary>
		/// Resolves the selected computer's server session folder, marks the selected server and
		/// dump on the computer lists, loads that dump, and starts the report thread. The keeper's
		/// session filtering runs before the guards below, so it happens even when no report
		/// starts.
		/// </summary>
		private void CreateReport()
		{
            string computerName = cbServers.Text;
            var serverSessionPath = ServerSessionHelper.GetServerSessionDir(_sessionKeeper.ReposPath,
                                                    providerReference.ManagedObjectName, computerName, Globals.Edition);

            ServerSessionKeeper.FilterClosed(_sessionKeeper.Get(providerReference.ManagedObjectName, computerName));
			if ((_computerList == null) || (cbServers.SelectedIndex == -1)) return;

			if ((prevSession == null) || (session == null)) return;

			// Combo entries come from _computerList, so the name looked up here is expected to be
			// found.
			IComputer selectedAgregat = GetComputerByName(_computerList, computerName);
            _computerList.SelectServer = selectedAgregat.Name;
            _computerList.SelectDump = selectedAgregat.PathDump;

			IComputerList scanList = (IComputerList)session.ProviderInnerObject;

            var scanAgregat = GetCompiteterByName(scanList, selectedAgregat);
            if (scanAgregat != null)
            {
                scanList.SelectServer = scanAgregat.Name;
                scanList.SelectDump = scanAgregat.PathDump;
            }
            else
            {
                // The selected computer is missing from the current session's list, so no report
                // is started.
                MessageBox.Show(ProviderStrings.GetText19(), ProviderStrings.GetErrorCaption(),
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The dump file named by the selection is loaded as the only entry of the session
            // collection passed to the generator.
            var prevSummary = ServerSessionLoader.LoadFromFile(Funcs.Combine(serverSessionPath, scanList.SelectDump));
            var ssCollection = new List<ServerSession>();
            ssCollection.Add(prevSummary);

            
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                labelScanStatus.Show();
                try
                {
                    var reportHelper = new ReportHelper(computerName, serverSessionPath, SCMLib.TaskInfo.TaskInfoLoader.Load(providerReference.ManagedObjectName));
                    // Exposed as the progress source that the polling thread in StartReport reads.
                    counter = reportHelper;
                    reportHelper.FilterSystem = false;
                    reportHelper.ShowEllaVanProgressBar = false;
                    var outputPath = GetReportPath();
                    // Creates the report folder on first use so that the generator can write the
                    // output file.
                    if (!Directory.GetParent(outputPath).Exists)
                    {
                        Funcs.CreateDirectory(Directory.GetParent(outputPath).FullName) ;
                    }
                    ReportPath = outputPath;
                    if (outputPath != null)
                    {
                        // Status moves from Running to Success, Aborted or Failed. The finally
                        // block marshals ReportFinished to the UI thread in every case.
                        _reportThread = new Thread(() =>
                                                   {
                                                       try
                                                       {
                                                           ReportRunnerStatus = SessionReportRunnerStatus.Running;
                                                           reportHelper.GenerateReport(computerName, ssCollection, outputPath);
                                                           ReportRunnerStatus = SessionReportRunnerStatus.Success;
                                                       }
                                                       catch (ThreadAbortException)
                                                       {
                                                           ReportRunnerStatus = SessionReportRunnerStatus.Aborted;
                                                           _exceptionMessage = ConfigurationResources.GetText31();
                                                       }
                                                       catch (Exception e1)
                                                       {
                                                           ReportRunnerStatus = SessionReportRunnerStatus.Failed;
                                                           _exceptionMessage = e1.Message;
                                                           Tracer.TraceFormatInfo("Exception - {0}", e1);
                                                       }
                                                       finally
                                                       {
                                                           Invoke(new MethodInvoker(ReportFinished));
                                                       }
                                                   });

                        labelScanStatus.Text = ConfigurationResources.GetTitleText();
                        // Buttons are switched before the thread starts, so a second report cannot
                        // begin while one is running.
                        btnCreateReport.Enabled = false;
                        btnAbortReport.Enabled = !btnCreateReport.Enabled;
                        linkViewReport.Enabled = false;
                        _reportThread.Start();
                    }
                }
                catch (Exception)
                {
                    // Setup failed before the thread started; restore the idle button state.
                    btnCreateReport.Enabled = true;
                    btnAbortReport.Enabled = !btnCreateReport.Enabled;
                    labelScanStatus.Hide();
                }
            }
            catch (Exception ex)
            {
                // Errors escaping the inner handler are only traced, not shown.
                Tracer.TraceFormatInfo("Exception - {0}", ex);
            }
        }

        #region ISessionControl Members

        /// <summary>
        /// Fields are assigned before PrepareData because it reads them. Any failure while filling
        /// the controls is shown as an error box.
        /// </summary>
        public void Initialize(ProviderReference providerReference, IChangeReporterSession session, IChangeReporterSession prevSession)
        {
            this.providerReference = providerReference;
            this.session = session;
            this.prevSession = prevSession;

            try
            {
                PrepareData();
                UpdateData();
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, ex, this);
            }
        }

        public IChangeReporterSession Session
        {
            get { return session; }
        }

        public IChangeReporterSession PreviousSession
        {
            get { return prevSession; }
        }

        public ProviderReference ProviderReference
        {
            get { return providerReference; }
        }

        #endregion

        public SessionUserControl()
        {
            InitializeComponent();
        }

        private void btnCreateReport_Click(object sender, EventArgs e)
        {
            StartReport(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control layout. The create and abort buttons, view link, progress bar, server
        /// combo and hint labels start hidden, and the abort button starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SessionUserControl));
            label4 = new Label();
            topSeparatorLabel = new Label();
            headerPictureBox = new PictureBox();
            imAgregatStatus = new PictureBox();
            errorDetailCaptionLabel = new Label();
            serversCaptionLabel = new Label();
            labelAgregatStatus = new Label();
            statusCaptionLabel = new Label();
            lvAgregatScanStatus = new ListView();
            columnServer = new ColumnHeader();
            columnStatus = new ColumnHeader();
            errorDetailBox = new RichTextBox();
            summaryLabel = new Label();
            summaryCaptionLabel = new Label();
            reportLogCaptionLabel = new Label();
            reportLogBox = new RichTextBox();
            bottomSeparatorLabel = new Label();
            btnCreateReport = new Button();
            btnAbortReport = new Button();
            linkViewReport = new LinkLabel();
            progressBar1 = new ProgressBar();
            labelScanStatus = new Label();
            reportHintLabel = new Label();
            serverCaptionLabel = new Label();
            cbServers = new ComboBox();
            ((ISupportInitialize)headerPictureBox).BeginInit();
            ((ISupportInitialize)imAgregatStatus).BeginInit();
            SuspendLayout();
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            label4.ForeColor = Color.FromArgb(0, 51, 153);
            label4.Location = new Point(57, 16);
            label4.Name = StringTable.LookupString(111607684);
            label4.Size = new Size(187, 15);
            label4.TabIndex = 10;
            label4.Text = StringTable.LookupString(111607699);
            // 
            // topSeparatorLabel
            // 
            topSeparatorLabel.BorderStyle = BorderStyle.Fixed3D;
            topSeparatorLabel.Location = new Point(147, 28);
            topSeparatorLabel.Name = StringTable.LookupString(111605175);
            topSeparatorLabel.Size = new Size(638, 2);
            topSeparatorLabel.TabIndex = 15;
            topSeparatorLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // headerPictureBox
            // 
            headerPictureBox.Image = (Image)resources.GetObject(StringTable.LookupString(111605542));
            headerPictureBox.Location = new Point(3, 3);
            headerPictureBox.Name = StringTable.LookupString(111605518);
            headerPictureBox.Size = new Size(48, 48);
            headerPictureBox.TabIndex = 131;
            headerPictureBox.TabStop = false;
            // 
            // imAgregatStatus
            // 
            imAgregatStatus.Image = (Image)resources.GetObject(StringTable.LookupString(111607755));
            imAgregatStatus.Location = new Point(181, 54);
            imAgregatStatus.Name = StringTable.LookupString(111607335);
            imAgregatStatus.Size = new Size(16, 16);
            imAgregatStatus.TabIndex = 150;
            imAgregatStatus.TabStop = false;
            // 
            // errorDetailCaptionLabel
            // 
            errorDetailCaptionLabel.AutoSize = true;
            errorDetailCaptionLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            errorDetailCaptionLabel.ForeColor = Color.Black;
            errorDetailCaptionLabel.Location = new Point(58, 372);
            errorDetailCaptionLabel.Name = StringTable.LookupString(111607301);
            errorDetailCaptionLabel.Size = new Size(78, 15);
            errorDetailCaptionLabel.TabIndex = 60;
            errorDetailCaptionLabel.Text = StringTable.LookupString(111607317);
            // 
            // serversCaptionLabel
            // 
            serversCaptionLabel.AutoSize = true;
            serversCaptionLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            serversCaptionLabel.ForeColor = Color.Black;
            serversCaptionLabel.Location = new Point(58, 210);
            serversCaptionLabel.Name = StringTable.LookupString(111607395);
            serversCaptionLabel.Size = new Size(90, 15);
            serversCaptionLabel.TabIndex = 50;
            serversCaptionLabel.Text = StringTable.LookupString(111607360);
            // 
            // labelAgregatStatus
            // 
            labelAgregatStatus.AutoSize = true;
            labelAgregatStatus.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelAgregatStatus.Location = new Point(203, 54);
            labelAgregatStatus.Name = StringTable.LookupString(111607469);
            labelAgregatStatus.Size = new Size(48, 15);
            labelAgregatStatus.TabIndex = 25;
            labelAgregatStatus.Text = StringTable.LookupString(111607472);
            // 
            // statusCaptionLabel
            // 
            statusCaptionLabel.AutoSize = true;
            statusCaptionLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            statusCaptionLabel.ForeColor = Color.Black;
            statusCaptionLabel.Location = new Point(58, 54);
            statusCaptionLabel.Name = StringTable.LookupString(111607430);
            statusCaptionLabel.Size = new Size(42, 15);
            statusCaptionLabel.TabIndex = 20;
            statusCaptionLabel.Text = StringTable.LookupString(111607535);
            // 
            // lvAgregatScanStatus
            // 
            lvAgregatScanStatus.AllowColumnReorder = true;
            lvAgregatScanStatus.Columns.AddRange(new ColumnHeader[] {
                columnServer,
                columnStatus});
            lvAgregatScanStatus.FullRowSelect = true;
            lvAgregatScanStatus.GridLines = true;
            lvAgregatScanStatus.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            lvAgregatScanStatus.HideSelection = false;
            lvAgregatScanStatus.Location = new Point(181, 210);
            lvAgregatScanStatus.MultiSelect = false;
            lvAgregatScanStatus.Name = StringTable.LookupString(111607549);
            lvAgregatScanStatus.ShowGroups = false;
            lvAgregatScanStatus.Size = new Size(600, 145);
            lvAgregatScanStatus.TabIndex = 55;
            lvAgregatScanStatus.UseCompatibleStateImageBehavior = false;
            lvAgregatScanStatus.View = View.Details;
            lvAgregatScanStatus.SelectedIndexChanged += new EventHandler(lvAgregatScanStatus_SelectedIndexChanged);
            // 
            // columnServer
            // 
            columnServer.Text = StringTable.LookupString(111607492);
            columnServer.Width = 274;
            // 
            // columnStatus
            // 
            columnStatus.Text = StringTable.LookupString(111607519);
            columnStatus.Width = 306;
            // 
            // errorDetailBox
            // 
            errorDetailBox.DetectUrls = false;
            errorDetailBox.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            errorDetailBox.Location = new Point(181, 372);
            errorDetailBox.Name = StringTable.LookupString(111607084);
            errorDetailBox.ReadOnly = true;
            errorDetailBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            errorDetailBox.Size = new Size(600, 140);
            errorDetailBox.TabIndex = 65;
            errorDetailBox.Text = string.Empty;
            errorDetailBox.LinkClicked += new LinkClickedEventHandler(errorDetailBox_LinkClicked);
            // 
            // summaryLabel
            // 
            summaryLabel.AutoSize = true;
            summaryLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            summaryLabel.Location = new Point(178, 84);
            summaryLabel.Name = StringTable.LookupString(111607090);
            summaryLabel.Size = new Size(183, 15);
            summaryLabel.TabIndex = 35;
            summaryLabel.Text = StringTable.LookupString(111605082);
            // 
            // summaryCaptionLabel
            // 
            summaryCaptionLabel.AutoSize = true;
            summaryCaptionLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            summaryCaptionLabel.ForeColor = Color.Black;
            summaryCaptionLabel.Location = new Point(58, 84);
            summaryCaptionLabel.Name = StringTable.LookupString(111607060);
            summaryCaptionLabel.Size = new Size(48, 15);
            summaryCaptionLabel.TabIndex = 30;
            summaryCaptionLabel.Text = StringTable.LookupString(111607137);
            // 
            // reportLogCaptionLabel
            // 
            reportLogCaptionLabel.AutoSize = true;
            reportLogCaptionLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            reportLogCaptionLabel.ForeColor = Color.Black;
            reportLogCaptionLabel.Location = new Point(58, 115);
            reportLogCaptionLabel.Name = StringTable.LookupString(111607158);
            reportLogCaptionLabel.Size = new Size(82, 15);
            reportLogCaptionLabel.TabIndex = 40;
            reportLogCaptionLabel.Text = StringTable.LookupString(111607132);
            // 
            // reportLogBox
            // 
            reportLogBox.DetectUrls = false;
            reportLogBox.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            reportLogBox.Location = new Point(181, 115);
            reportLogBox.Name = StringTable.LookupString(111607210);
            reportLogBox.ReadOnly = true;
            reportLogBox.ScrollBars = RichTextBoxScrollBars.Vertical;
            reportLogBox.Size = new Size(600, 78);
            reportLogBox.TabIndex = 45;
            reportLogBox.Text = string.Empty;
            // 
            // bottomSeparatorLabel
            // 
            bottomSeparatorLabel.BorderStyle = BorderStyle.Fixed3D;
            bottomSeparatorLabel.Location = new Point(65, 454);
            bottomSeparatorLabel.Name = StringTable.LookupString(111602351);
            bottomSeparatorLabel.Size = new Size(716, 2);
            bottomSeparatorLabel.TabIndex = 142;
            bottomSeparatorLabel.TextAlign = ContentAlignment.MiddleLeft;
            bottomSeparatorLabel.Visible = false;
            // 
            // btnCreateReport
            // 
            btnCreateReport.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            btnCreateReport.Location = new Point(65, 493);
            btnCreateReport.Name = StringTable.LookupString(111607183);
            btnCreateReport.Size = new Size(75, 23);
            btnCreateReport.TabIndex = 138;
            btnCreateReport.Text = StringTable.LookupString(111607199);
            btnCreateReport.UseVisualStyleBackColor = true;
            btnCreateReport.Visible = false;
            btnCreateReport.Click += new EventHandler(btnCreateReport_Click);
            // 
            // btnAbortReport
            // 
            btnAbortReport.Enabled = false;
            btnAbortReport.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            btnAbortReport.Location = new Point(384, 493);
            btnAbortReport.Name = StringTable.LookupString(111607278);
            btnAbortReport.Size = new Size(75, 23);
            btnAbortReport.TabIndex = 139;
            btnAbortReport.Text = StringTable.LookupString(111607295);
            btnAbortReport.UseVisualStyleBackColor = true;
            btnAbortReport.Visible = false;
            btnAbortReport.Click += new EventHandler(btnAbortReport_Click);
            // 
            // linkViewReport
            // 
            linkViewReport.AutoSize = true;
            linkViewReport.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            linkViewReport.ForeColor = Color.FromArgb(0, 102, 204);
            linkViewReport.Location = new Point(154, 501);
            linkViewReport.Name = StringTable.LookupString(111607282);
            linkViewReport.Size = new Size(211, 15);
            linkViewReport.TabIndex = 141;
            linkViewReport.TabStop = true;
            linkViewReport.Text = StringTable.LookupString(111607252);
            linkViewReport.Visible = false;
            linkViewReport.LinkClicked += new LinkLabelLinkClickedEventHandler(linkViewReport_LinkClicked);
            // 
            // progressBar1
            // 
            progressBar1.Location = new Point(387, 474);
            progressBar1.Name = StringTable.LookupString(111606799);
            progressBar1.Size = new Size(394, 23);
            progressBar1.TabIndex = 143;
            progressBar1.Visible = false;
            // 
            // labelScanStatus
            // 
            labelScanStatus.AutoSize = true;
            labelScanStatus.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            labelScanStatus.ForeColor = Color.Black;
            labelScanStatus.Location = new Point(226, 497);
            labelScanStatus.Name = StringTable.LookupString(111600353);
            labelScanStatus.Size = new Size(0, 15);
            labelScanStatus.TabIndex = 144;
            labelScanStatus.Visible = false;
            // 
            // reportHintLabel
            // 
            reportHintLabel.AutoSize = true;
            reportHintLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            reportHintLabel.ForeColor = Color.Black;
            reportHintLabel.Location = new Point(62, 462);
            reportHintLabel.Name = StringTable.LookupString(111601947);
            reportHintLabel.Size = new Size(611, 15);
            reportHintLabel.TabIndex = 145;
            reportHintLabel.Text = StringTable.LookupString(111606810);
            reportHintLabel.Visible = false;
            // 
            // serverCaptionLabel
            // 
            serverCaptionLabel.AutoSize = true;
            serverCaptionLabel.Font = new Font(StringTable.LookupString(111600270), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            serverCaptionLabel.ForeColor = Color.Black;
            serverCaptionLabel.Location = new Point(62, 474);
            serverCaptionLabel.Name = StringTable.LookupString(111602437);
            serverCaptionLabel.Size = new Size(75, 15);
            serverCaptionLabel.TabIndex = 154;
            serverCaptionLabel.Text = StringTable.LookupString(111606937);
            serverCaptionLabel.Visible = false;
            // 
            // cbServers
            // 
            cbServers.DropDownStyle = ComboBoxStyle.DropDownList;
            cbServers.FormattingEnabled = true;
            cbServers.Location = new Point(164, 473);
            cbServers.Name = StringTable.LookupString(111607012);
            cbServers.Size = new Size(295, 21);
            cbServers.TabIndex = 155;
            cbServers.Visible = false;
            // 
            // SessionUserControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = Color.White;
            Controls.Add(reportLogBox);
            Controls.Add(reportLogCaptionLabel);
            Controls.Add(errorDetailBox);
            Controls.Add(summaryLabel);
            Controls.Add(summaryCaptionLabel);
            Controls.Add(lvAgregatScanStatus);
            Controls.Add(imAgregatStatus);
            Controls.Add(errorDetailCaptionLabel);
            Controls.Add(serversCaptionLabel);
            Controls.Add(labelAgregatStatus);
            Controls.Add(statusCaptionLabel);
            Controls.Add(label4);
            Controls.Add(topSeparatorLabel);
            Controls.Add(headerPictureBox);
            Controls.Add(cbServers);
            Controls.Add(serverCaptionLabel);
            Controls.Add(reportHintLabel);
            Controls.Add(labelScanStatus);
            Controls.Add(progressBar1);
            Controls.Add(bottomSeparatorLabel);
            Controls.Add(linkViewReport);
            Controls.Add(btnAbortReport);
            Controls.Add(btnCreateReport);
            Name = StringTable.LookupString(111607028);
            Size = new Size(794, 522);
            ((ISupportInitialize)headerPictureBox).EndInit();
            ((ISupportInitialize)imAgregatStatus).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

/*
 * Hosts a report page inside a management console form view: an HTML page with parameter filters
 * is shown first, and after the user submits, a server report is prepared on a background thread
 * and rendered in the ReportViewer. Initialize must run before Load, because nearly every step
 * reads view_. The Load event calls ShowReport, which clears the browser, and the browser's
 * DocumentCompleted event then checks connection settings and builds the filters. The submit
 * button starts backgroundWorker1 behind a modal waiting form. When the worker finishes, it either
 * renders the report or writes the error into the browser page, and loadState_ records which stage
 * has been reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using EllaVan.ProviderInteropController;
using Microsoft.ManagementConsole;
using EllaVan.SQLReportViewer.Subscription;
using System.Data.SqlClient;
using EllaVan.SnapInLib;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using sessioninterfaces;
using EllaVan.SqlWizard;
using System.Web;
using Reporting;
using EllaVanLib;
using EllaVanLib.DBSaver;

namespace EllaVan.SQLReportViewer
{
    public partial class ReportUserControl : EllavanUserControl, IFormViewControl
    {


        #region Constructors, Initialization

        /// <summary>
        /// Only builds the child controls; the view and the extra toolbar buttons are attached
        /// later by Initialize.
        /// </summary>
        public ReportUserControl()
        {
            InitializeComponent();
        }

        #region Old Constructors
        /// <summary>
        /// Stores the view and adds extra buttons to the ReportViewer's own toolbar panel. The view
        /// must be a ReportView, or the cast throws. Both button helpers call
        /// PerformSubscriptionPanelOffset, so when both find their anchor button, the refresh
        /// button's later call sets the final splitter position.
        /// </summary>
        public void Initialize(FormView view)
        {
            LicenseClickSender = view;
            view_ = (ReportView)view;
            AddCreateSubscriptionButton();
            AddTaskButtons();
            // Paints the viewer's header and the panel holding its Show details button white; both
            // are found by name inside the viewer's control tree.
            ReportFilterPanelInitialization();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// reportViewer and webBrowser share the location (0, 74), and the visibility helpers show
        /// one or the other. The filter control and its buttons sit over the browser page and are
        /// moved at run time by ArrangeFilterControls. Each SetChildIndex call moves a control to
        /// index 0, so the last one moved ends up in front.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.reportViewer = new Microsoft.Reporting.WinForms.ReportViewer();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.submitQueryButton = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.btnCreateSubscription = new System.Windows.Forms.Button();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.ToolTip_Subscription = new System.Windows.Forms.ToolTip(this.components);
            this.ToolTip_A = new System.Windows.Forms.ToolTip(this.components);
            this.reportFiltersControl = new ReportFiltersUserControl();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EllavanEMC)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Size = new System.Drawing.Size(864, 583);
            // 
            // reportViewer
            // 
            this.reportViewer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.reportViewer.Location = new System.Drawing.Point(0, 74);
            this.reportViewer.Name = StringDecoder.LookupString(-310028091);
            this.reportViewer.Padding = new System.Windows.Forms.Padding(7, 7, 0, 0);
            this.reportViewer.ProcessingMode = Microsoft.Reporting.WinForms.ProcessingMode.Remote;
            this.reportViewer.ShowFindControls = false;
            this.reportViewer.Size = new System.Drawing.Size(864, 509);
            this.reportViewer.TabIndex = 1;
            this.reportViewer.Hyperlink += new Microsoft.Reporting.WinForms.HyperlinkEventHandler(this.reportViewer_Hyperlink);
            this.reportViewer.ReportError += new Microsoft.Reporting.WinForms.ReportErrorEventHandler(this.reportViewer_ReportError);
            // 
            // linkLabel
            // 
            this.linkLabel.ActiveLinkColor = System.Drawing.Color.RoyalBlue;
            this.linkLabel.AutoSize = true;
            this.linkLabel.BackColor = System.Drawing.Color.Transparent;
            this.linkLabel.Font = new System.Drawing.Font(StringDecoder.LookupString(-310026456), 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabel.LinkArea = new System.Windows.Forms.LinkArea(27, 10);
            this.linkLabel.Location = new System.Drawing.Point(60, 141);
            this.linkLabel.Name = StringDecoder.LookupString(-310026477);
            this.linkLabel.Size = new System.Drawing.Size(674, 39);
            this.linkLabel.TabIndex = 2;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = StringDecoder.LookupString(-310026489);
            this.linkLabel.UseCompatibleTextRendering = true;
            this.linkLabel.Visible = false;
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // submitQueryButton
            // 
            this.submitQueryButton.Location = new System.Drawing.Point(548, 306);
            this.submitQueryButton.Name = StringDecoder.LookupString(-310026707);
            this.submitQueryButton.Size = new System.Drawing.Size(78, 23);
            this.submitQueryButton.TabIndex = 6;
            this.submitQueryButton.Text = StringDecoder.LookupString(-310026735);
            this.submitQueryButton.UseVisualStyleBackColor = true;
            this.submitQueryButton.Click += new System.EventHandler(this.submitQueryButton_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // btnCreateSubscription
            // 
            this.btnCreateSubscription.Location = new System.Drawing.Point(548, 335);
            this.btnCreateSubscription.Name = StringDecoder.LookupString(-310026749);
            this.btnCreateSubscription.Size = new System.Drawing.Size(78, 23);
            this.btnCreateSubscription.TabIndex = 107;
            this.btnCreateSubscription.Text = StringDecoder.LookupString(-310026641);
            this.btnCreateSubscription.UseVisualStyleBackColor = true;
            this.btnCreateSubscription.Click += new System.EventHandler(this.btnCreateSubscription_Click);
            // 
            // webBrowser
            // 
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(0, 74);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = StringDecoder.LookupString(-310026678);
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(818, 501);
            this.webBrowser.TabIndex = 4;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // reportFiltersControl
            // 
            this.reportFiltersControl.AutoSize = true;
            this.reportFiltersControl.BackColor = System.Drawing.SystemColors.Window;
            this.reportFiltersControl.FilterElementsInterval = 150;
            this.reportFiltersControl.Location = new System.Drawing.Point(5, 310);
            this.reportFiltersControl.Mode = Microsoft.Reporting.WinForms.ProcessingMode.Local;
            this.reportFiltersControl.Name = StringDecoder.LookupString(-310026567);
            this.reportFiltersControl.ParameterInfoCollection = null;
            this.reportFiltersControl.ParametersSet = null;
            this.reportFiltersControl.Report = null;
            this.reportFiltersControl.ReportParametersHandler = null;
            this.reportFiltersControl.ReportServerUrl = null;
            this.reportFiltersControl.Size = new System.Drawing.Size(487, 239);
            this.reportFiltersControl.TabIndex = 5;
            this.reportFiltersControl.UseCachedMode = false;
            // 
            // ReportUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.btnCreateSubscription);
            this.Controls.Add(this.submitQueryButton);
            this.Controls.Add(this.reportFiltersControl);
            this.Controls.Add(this.reportViewer);
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.webBrowser);
            this.Name = StringDecoder.LookupString(-310026600);
            this.Size = new System.Drawing.Size(864, 583);
            this.Load += new System.EventHandler(this.ReportUserControl_Load);
            this.Resize += new System.EventHandler(this.ReportUserControl_Resize);
            this.Controls.SetChildIndex(this.panel, 0);
            this.Controls.SetChildIndex(this.webBrowser, 0);
            this.Controls.SetChildIndex(this.linkLabel, 0);
            this.Controls.SetChildIndex(this.reportViewer, 0);
            this.Controls.SetChildIndex(this.reportFiltersControl, 0);
            this.Controls.SetChildIndex(this.submitQueryButton, 0);
            this.Controls.SetChildIndex(this.btnCreateSubscription, 0);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EllavanEMC)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Fields and Properties

        #region Properties

        /// <summary>
        /// The backing field is also overwritten by SetupSRSConnectionSettings with the server from
        /// the provider's settings, so a value set here does not survive a report load.
        /// </summary>
        public string ReportServerUrl
        {
            get { return reportServerUrl_; }
            set { reportServerUrl_ = value; }
        }
        /// <summary>
        /// Only stored; the viewer's report path is taken from the reports manager's SRS settings
        /// instead.
        /// </summary>
        public string ReportPath
        {
            get { return reportPath_; }
            set { reportPath_ = value; }
        }



        #endregion

        #region Fields

        private System.ComponentModel.IContainer components;
        private Microsoft.Reporting.WinForms.ReportViewer reportViewer;
        private System.Windows.Forms.LinkLabel linkLabel;
        private ReportFiltersUserControl reportFiltersControl;
        private System.Windows.Forms.Button submitQueryButton;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.Button btnCreateSubscription;
        private System.Windows.Forms.WebBrowser webBrowser;
        private System.Windows.Forms.ToolTip ToolTip_Subscription;
        private System.Windows.Forms.ToolTip ToolTip_A;

        /// <summary>
        /// Set in Initialize; it supplies the report, the provider settings and the reports manager
        /// to nearly every method.
        /// </summary>
        private ReportView view_;
        /// <summary>
        /// Created lazily by SetupSRSConnectionSettings and released by DisposeSRSLibrary on
        /// reload.
        /// </summary>
        private ReportServerClient srsLibrary_;
        private string reportServerUrl_;
        private string reportPath_;

        /// <summary>
        /// Modal dialog shown while backgroundWorker1 runs; a new one is created for each submit
        /// and closed in RunWorkerCompleted.
        /// </summary>
        WaitingForm _waitingForm;

        /// <summary>
        /// Stage of the load sequence; DocumentCompleted runs its connection check only while this
        /// is NotLoaded.
        /// </summary>
        LoadState loadState_;
        /// <summary>
        /// Built on first use by GetHyperlinkFilters.
        /// </summary>
        private FilterCollection hyperlinkFilters_;
        #endregion

        #endregion

        #region Events
        /// <summary>
        /// The link label is shown only by ShowSettingsNotConfigured, so clicking it hands control
        /// back to the view when reporting settings are missing.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            view_.NotifyChanged();
        }

        #endregion

        /// <summary>
        /// With false, hides the viewer and shows the browser page, the filters and the submit
        /// button. The subscription button also requires the provider to support the subscription
        /// interface.
        /// </summary>
        private void SetVisibility(bool visible)
        {
            this.reportViewer.Visible = visible;
            webBrowser.Visible = !visible;
            reportFiltersControl.Visible = !visible;
            submitQueryButton.Visible = !visible;
            btnCreateSubscription.Visible = !visible && IsChangeReporterSubscriptionProvider();
        }

        /// <summary>
        /// Hides everything except linkLabel; used whenever reporting is disabled or the connection
        /// settings fail their check.
        /// </summary>
        private void ShowSettingsNotConfigured()
        {
            webBrowser.Visible = false;
            linkLabel.Visible = true;
            reportViewer.Visible = false;
            reportFiltersControl.Visible = false;
            submitQueryButton.Visible = false;
            btnCreateSubscription.Visible = false;
        }

        /// <summary>
        /// NotLoaded and FiltersLoaded show the browser page with its filters; any other state
        /// shows the ReportViewer instead. For ReportLoaded, showFilters is false, so the browser,
        /// the filters and the submit button are hidden and the viewer appears.
        /// </summary>
        private void ApplyLoadState(LoadState state)
        {
            bool showFilters = state == LoadState.NotLoaded || state == LoadState.FiltersLoaded;
            webBrowser.Visible = showFilters;
            linkLabel.Visible = false;
            reportViewer.Visible = !webBrowser.Visible;
            reportFiltersControl.Visible = showFilters;
            submitQueryButton.Visible = showFilters;
            btnCreateSubscriptionSetVisibility(showFilters);
        }

        private LoadState GetLoadState()
        {
            return loadState_;
        }

        private void SetLoadState(LoadState state)
        {
            loadState_ = state;
        }

        /// <summary>
        /// Entry point on Load and on reload. The submit button caption is formatted with Chart for
        /// chart reports and with Report for every other type.
        /// </summary>
        private void ShowReport()
        {
            this.SetVisibility(false);
            submitQueryButton.Text = string.Format(StringDecoder.LookupString(-310026624), 
                (view_.GetReport().Type == ReportType.Chart ? view_.GetReport().Type.ToString():ReportType.Report.ToString()));
            // When SQL reporting is disabled in the provider's settings, the link label is shown
            // and nothing is loaded.
            if (view_.GetProviderReference().SQLReportingSettings.SQLReportingEnabled == false)
                ShowSettingsNotConfigured();
            else
                LoadReport();
        }

        /// <summary>
        /// Restarts the sequence from NotLoaded. Clearing the browser assigns new DocumentText, and
        /// the DocumentCompleted event that follows performs the connection check and the filter
        /// setup.
        /// </summary>
        public void LoadReport()
        {
            SetLoadState(LoadState.NotLoaded);
            ApplyLoadState(GetLoadState());
            ClearBrowserContent();
            
        }


        

        #region Helpers

        /// <summary>
        /// Called on the worker thread from InitializeSRSReport and on the UI thread from
        /// RefreshReport. The viewer's properties are set through Invoke so that they are always
        /// touched on the control's own thread. new Uri throws if the configured server is not a
        /// valid absolute URI; when this runs from DoWork, that exception becomes the worker's
        /// error.
        /// </summary>
        private void SetupSRSConnectionSettings()
        {
            if (srsLibrary_ == null)
                srsLibrary_ = new ReportServerClient();
            reportServerUrl_ = view_.GetProviderReference().SQLReportingSettings.SRSReportServer;
            reportViewer.Invoke(new MethodInvoker(delegate
            {
                reportViewer.ServerReport.ReportServerUrl = new Uri(reportServerUrl_);
                reportViewer.ServerReport.ReportPath = GetSRSSettings().ReportSRSPath(view_.GetReport());
            }));
            // Connect runs on the calling thread, after the viewer has been pointed at the same
            // server.
            srsLibrary_.Connect(reportServerUrl_);
        }

        private void DisposeSRSLibrary()
        {
            if (srsLibrary_ != null)
            {
                srsLibrary_.Dispose();
                srsLibrary_ = null;
            }
        }

        /// <summary>
        /// Synchronizes the report first and then each of its linked reports, passing the same
        /// client and worker each time.
        /// </summary>
        private void InitSRSReport(Report report)
        {
            ReportSynchronizer.SynchronizeReport(report, view_.GetProviderReference(), srsLibrary_, backgroundWorker1);
            foreach (Report linkedReport in report.LinkedReports)
            {
                ReportSynchronizer.SynchronizeReport(linkedReport, view_.GetProviderReference(), srsLibrary_, backgroundWorker1);
            }
        }

        /// <summary>
        /// Reset clears the viewer's server report, so the URL, path and parameters are set again
        /// before rendering. A timeout of -1 removes the processing time limit, and the parameters
        /// come from the current filter values.
        /// </summary>
        private void RefreshReport()
        {
            reportViewer.Reset();
            SetupSRSConnectionSettings();
            ReportParametersSet parametersSet = GetReportParametersSet();
            reportViewer.ServerReport.Timeout = -1;
            reportViewer.ServerReport.SetParameters(parametersSet.ToReportParameterList());
            reportViewer.RefreshReport();
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            ReloadReport();
        }

        /// <summary>
        /// Disposes the SRS client so that the next load connects afresh, then reruns ShowReport
        /// from the start.
        /// </summary>
        private void ReloadReport()
        {
            reportViewer.Reset();
            DisposeSRSLibrary();
            ShowReport();
        }
        #endregion


        #region WebBrowserControlevents
        /// <summary>
        /// Fires after every DocumentText assignment. Only a completion in the NotLoaded stage
        /// checks the connection settings and builds the filter page. ShowFilterPage assigns new
        /// text, and the state is FiltersLoaded by the time that second completion arrives, so the
        /// second pass only rearranges the filters.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Cursor oldCursor = Cursor;
            Cursor = Cursors.WaitCursor;
            if (GetLoadState() == LoadState.NotLoaded)
            {
                try
                {
                    // Check SRS and SQL connection parameters
                    SQLReportingSettings settings = view_.GetProviderReference().SQLReportingSettings;
                    // If either check fails, the method ends here with LoadError and the link
                    // label. The cursor is restored on every early return.
                    if (!CommonFuncs.CheckSQLConnectionParameters(settings.SQLServer, settings.User, settings.Password, settings.IsIntegratedSecurityEnabled)
                        || !CommonFuncs.CheckSRSConnectionParameters(settings.SRSReportServer))
                    {
                        SetLoadState(LoadState.LoadError);
                        ShowSettingsNotConfigured();
                        Cursor = oldCursor;
                        return;
                    }
                    
                    ShowFilterPage(DefineErrorMessage());
                    SetLoadState(LoadState.FiltersLoaded);
                }
                catch (ReportingSettingsNotConfiguredException)
                {
                    SetLoadState(LoadState.LoadError);
                    ShowSettingsNotConfigured();
                    Cursor = oldCursor;
                    return;
                }
                catch (Exception excp)
                {
                    // Other failures leave the page in place but disable the filters, log the
                    // exception and show its message. The method then falls through to arrange the
                    // filters.
                    SetLoadState(LoadState.LoadError);
                    reportFiltersControl.Enabled = false;
                    Trace.TraceError(StringDecoder.LookupString(-310026497), excp.ToString());
                    MessageBox.Show(this, excp.Message, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
            }
            // Runs for every completion that did not return early above, in any state.
            ArrangeFilterControls();
            Cursor = oldCursor;
        }

        private void SetBrowserDocument(string document)
        {
            webBrowser.DocumentText = document;
        }

        /// <summary>
        /// Also renders the ordinary filter page. ShowFilterPage passes an empty settings object,
        /// while OnErrorSRSReport passes one carrying the exception message.
        /// </summary>
        private void DisplayErrorReport(InstallPathSettings report)
        {
            SetBrowserDocument(ReportHtmlBuilder.BuildReportHtml(view_.GetReport(), report));
        }

        /// <summary>
        /// Returns a fresh, empty settings object; callers add error text with SetServerPath when
        /// needed.
        /// </summary>
        private InstallPathSettings DefineErrorMessage()
        {
            InstallPathSettings report = new InstallPathSettings();
            return report;
        }

        /// <summary>
        /// Writes the page first and then builds the filter controls, whose position depends on the
        /// page height once the page finishes loading.
        /// </summary>
        private void ShowFilterPage(InstallPathSettings report)
        {
            DisplayErrorReport(report);
            GenerateReportFilters();
        }


        /// <summary>
        /// Checks only text and numeric boxes whose ParameterHolder tag is missing or reports not
        /// visible. An empty box passes only when its label contains the looked-up marker text.
        /// Otherwise a warning names the label, focus moves to that control, and false is returned
        /// at the first such box. Any exception during the check counts as passing.
        /// </summary>
        private bool CheckFilterElements()
        {
            try
            {
                Dictionary<Label, Control> controlList = reportFiltersControl.ReportParametersHandler.GetControlSet(reportFiltersControl.ParametersSet);

                foreach (KeyValuePair<Label, Control> item in controlList)
                {
                    Control control = item.Value;
                    ParameterHolder parameterHolder = control.Tag as ParameterHolder;
                    if (parameterHolder == null || !parameterHolder.GetVisible())
                        if ((control is TextBox || control is CNumericTextBox))
                        {
                            bool labelHasMarker = item.Key.Text.ToLower().Contains(StringDecoder.LookupString(-310026533));
                            if (String.IsNullOrEmpty(control.Text) && !labelHasMarker)
                            {
                                MessageBox.Show(this, StringDecoder.LookupString(-310026552) + item.Key.Text + StringDecoder.LookupString(-310026969), StringDecoder.LookupString(-310026881), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                                reportFiltersControl.SetFocus(item.Value.Name);
                                return false;
                            }
                        }
                }
            }
            catch
            {
                return true;
            }
            return true;
        }


        /// <summary>
        /// Returns the live filter values; RefreshReport converts them into the viewer's parameter
        /// list.
        /// </summary>
        private ReportParametersSet GetReportParametersSet()
        {
            return reportFiltersControl.ParametersSet;
        }


        #endregion

        #region Async report building
        /// <summary>
        /// Runs on a thread-pool thread; any exception thrown inside becomes e.Error in
        /// RunWorkerCompleted.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            InitializeSRSReport();
        }

        /// <summary>
        /// Runs on the UI thread. Progress text is copied to the waiting form only while that form
        /// exists and is visible.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (_waitingForm != null && _waitingForm.Visible)
                _waitingForm.DescriptionText = e.UserState.ToString();
        }

        /// <summary>
        /// Worker-thread part of a submit. After the progress messages and the settings check,
        /// SRS-sourced reports get their connection and synchronization, and then the configured
        /// database must exist. A missing database throws an exception whose message names the
        /// database, and also includes DB_Utils.UncompatibleDB when that value is not empty.
        /// </summary>
        private void InitializeSRSReport()
        {
            
            backgroundWorker1.ReportProgress(0, StringDecoder.LookupString(-310026899));
            backgroundWorker1.ReportProgress(0, string.Format(StringDecoder.LookupString(-310026936), view_.GetProviderReference().SQLReportingSettings.SRSReportServer));
            CommonFuncs.IsSettingsConfigured(view_.GetProviderReference().SQLReportingSettings);
            if (view_.GetReport().Source == ReportSource.SRS)
            {
                SetupSRSConnectionSettings();
                InitSRSReport(view_.GetReport());
            }
            SQLReportingSettings settings = view_.GetProviderReference().SQLReportingSettings;
            backgroundWorker1.ReportProgress(0, string.Format(StringDecoder.LookupString(-310026832),settings.DataBase));
            if(ProviderDatabaseController.DatabaseExists(settings.SQLServer,
                settings.DataBase, settings.IsIntegratedSecurityEnabled, settings.User, settings.Password) == false)
            {
                string exept = string.Format(LocalizedResources.LocalizedString31(), settings.DataBase);
                string uncompatexcept = (string.IsNullOrEmpty(DB_Utils.UncompatibleDB))? exept:string.Format(StringDecoder.LookupString(-310034407),exept,DB_Utils.UncompatibleDB);
                throw new Exception(uncompatexcept);
            }
            
        }
        /// <summary>
        /// Closing the waiting form ends its ShowDialog call in submitQueryButton_Click. This event
        /// is posted to the UI message loop, and the field is assigned before that loop pumps again
        /// inside ShowDialog. On success the report is rendered and the state moves to
        /// ReportLoaded, which swaps the browser for the viewer.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (_waitingForm.Visible) _waitingForm.Close();

            if (e.Error != null)
            {
                OnErrorSRSReport(e.Error);
            }
            else
            {
                RefreshReport();
                SetLoadState(LoadState.ReportLoaded);
                ApplyLoadState(GetLoadState());
            }
        }

        /// <summary>
        /// Only called with a non-null exception, so the filters end up disabled. Missing settings
        /// show the link label without changing the state. Any other error text is written into the
        /// browser page and the state becomes LoadError, so the next DocumentCompleted skips the
        /// connection check and only rearranges the filters.
        /// </summary>
        private void OnErrorSRSReport(Exception excep)
        {
            reportFiltersControl.Enabled = excep == null;
            if (excep is ReportingSettingsNotConfiguredException)
            {
                ShowSettingsNotConfigured();
                return;
            }
            InstallPathSettings param = DefineErrorMessage();
            param.SetServerPath(excep.Message);
            DisplayErrorReport(param);
            SetLoadState(LoadState.LoadError);
        }
        #endregion


        #region Dynamic filter parameters generation
        private List<string> GetValueBasedSpecialParameters()
        {
            return EllaVan.SQLReportViewer.Subscription.QueryBasedParametersHandler.ParametersPrefixes;
        }

        /// <summary>
        /// Builds the handler chain for the filter control, added in this order: an exclusion
        /// handler given two fixed parameter names plus the query-based prefixes, a default setter,
        /// a session handler, and the query-based handler. The report is then assigned, the date
        /// defaults are corrected on whatever ParametersSet then holds, and LoadFilters builds the
        /// controls.
        /// </summary>
        private void GenerateReportFilters()
        {
            EllaVan.SQLReportViewer.Subscription.ReportParametersManager manager = new EllaVan.SQLReportViewer.Subscription.ReportParametersManager();
            List<string> excludedParams = new List<string>();
            excludedParams.Add("ProductNameRSTypeIdParameter");
            excludedParams.Add("RSTypeIdParameter");
            excludedParams.AddRange(GetValueBasedSpecialParameters());
            manager.HandlerList.Add(new ReportParametersHandlerExludeHidden(excludedParams));
            manager.HandlerList.Add(new ParameterDefaultSetter(view_.GetProviderReference().ManagedObjectDisplayName));
            // The license's product code is cast to DataSaveflg for the session handler.
            DataSaveflg productCode = (DataSaveflg)view_.GetProviderReference().ProviderLicInfo.DB_productCode;
            manager.HandlerList.Add(new ReportSessionHandler(view_.GetProviderReference().ProviderLicInfo.ProductName,
                view_.GetProviderReference().ManagedObjectDisplayName, productCode));
            manager.HandlerList.Add(new EllaVan.SQLReportViewer.Subscription.QueryBasedParametersHandler());
            reportFiltersControl.ReportParametersHandler = manager;
            reportFiltersControl.Report = view_.GetReport();

            CorrectReportParameterDefaultValues(reportFiltersControl.ParametersSet);
            
            reportFiltersControl.LoadFilters();
        }

        /// <summary>
        /// Applies only when at least two parameters exist and the first two are both DateTime;
        /// they become a from/to pair covering the last 24 hours. For example, at 14:30 the first
        /// default is 14:30 on the previous day and the second is 14:30 today. Both are written as
        /// text in the current culture's DateTime format.
        /// </summary>
        private void CorrectReportParameterDefaultValues(ReportParametersSet parametersSet)
        {
            if (parametersSet.ReportParameters.Count >= 2 && parametersSet.ReportParameters[0].DataType == Microsoft.Reporting.WinForms.ParameterDataType.DateTime && parametersSet.ReportParameters[1].DataType == Microsoft.Reporting.WinForms.ParameterDataType.DateTime)
            {
                DateTime dtFrom = DateTime.Now - new TimeSpan(1, 0, 0, 0);
                parametersSet.ReportParameters[0].DefaultValue = new ReportParameterValidValue("DATETIME", dtFrom.ToString());
                DateTime dt = DateTime.Now;
                parametersSet.ReportParameters[1].DefaultValue = new ReportParameterValidValue("DATETIME", dt.ToString());
            }

        }
        #endregion

        #region Control actions
        /// <summary>
        /// Shows the form's own subscription button only when it is requested and the provider
        /// supports subscriptions.
        /// </summary>
        private void btnCreateSubscriptionSetVisibility(bool visible)
        {
            btnCreateSubscription.Visible = visible && IsChangeReporterSubscriptionProvider();
        }

        private bool IsChangeReporterSubscriptionProvider()
        {
            return view_.GetProviderReference().SupportsInterface<IChangeReporterSubscriptionProvider>();
        }


        #endregion


        #region Subscription


        /// <summary>
        /// Shared by the form's own button and by the button added to the viewer's toolbar.
        /// </summary>
        void btnCreateSubscription_Click(object sender, EventArgs e)
        {
            SubscriptionWizard form1 = new SubscriptionWizard(GetChangeReporterConfiguration(), 
                view_.GetProviderReference(), view_.GetReport());
            form1.Start(this);
            view_.RequestRefresh();
        }

        /// <summary>
        /// Places the filters 16 pixels below the rendered page and both buttons 16 pixels to their
        /// right. The subscription button sits 29 pixels below submit, which is its 23-pixel height
        /// plus 6. With the browser at top 74 and content ending at 200, the filters go to 290,
        /// submit to 294 and subscription to 323. Filters and submit are made visible whatever the
        /// state.
        /// </summary>
        private void ArrangeFilterControls()
        {
            int padding = 16;
            reportFiltersControl.SetMainLabelPadding(padding);
            reportFiltersControl.Top = webBrowser.Top + GetBrowserContentHeight() + padding;
            submitQueryButton.Top = reportFiltersControl.Top + 4;
            btnCreateSubscription.Top = submitQueryButton.Top + 29;
            int left = reportFiltersControl.Left + reportFiltersControl.Width + padding;
            btnCreateSubscription.Left = left;
            submitQueryButton.Left = left;
            reportFiltersControl.Visible = true;
            submitQueryButton.Visible = true;
        }

        /// <summary>
        /// Uses the bottom edge of the body's last child element as the page height, or 0 when the
        /// body has no children.
        /// </summary>
        private int GetBrowserContentHeight()
        {
            int count = webBrowser.Document.Body.Children.Count;
            if (count > 0)
                return webBrowser.Document.Body.Children[count - 1].OffsetRectangle.Bottom;
            return 0;
        }


        #endregion

        /// <summary>
        /// RunWorkerAsync is called before ShowDialog, which blocks here until RunWorkerCompleted
        /// closes the form. Nothing runs when a required filter is empty.
        /// </summary>
        private void submitQueryButton_Click(object sender, EventArgs e)
        {
            if (CheckFilterElements())
            {
                this.backgroundWorker1.RunWorkerAsync();
                _waitingForm = new WaitingForm();
                _waitingForm.ShowDialog();
            }
        }


        #region Tray buttons and webbrowser initialization


        private void ReportUserControl_Load(object sender, EventArgs e)
        {
            ShowReport();
        }

        private void ReportUserControl_Resize(object sender, EventArgs e)
        {
            RealocatePlaceSharingPanel();
            PerformInitialSplitContainerAspectRatio();
        }

        private void RealocatePlaceSharingPanel()
        {
        }

        private void PerformInitialSplitContainerAspectRatio()
        {
        }

        private void ReportFilterPanelInitialization()
        {
            Control panelHeaderTextControl = FindControl<Control>(reportViewer, "HeaderTable");
            panelHeaderTextControl.BackColor = System.Drawing.Color.White;
            Panel reportFilterPanel =
                (FindControl<Button>(reportViewer, "Show details").Parent as Panel);
            reportFilterPanel.BackColor = System.Drawing.Color.White;
        }


        private void ClearBrowserContent()
        {
            SetBrowserDocument(String.Empty);
        }


        private void AddTaskButtons()
        {
            AddRefreshButton();
        }


        /// <summary>
        /// Adds a refresh button at the bottom of the panel that holds the viewer's Show details
        /// button, matching that button's left edge and size. It returns quietly if the button is
        /// absent. The splitter is then moved down to the panel height plus the new button's bottom
        /// margin.
        /// </summary>
        private void AddRefreshButton()
        {
            Button showDetailsButton = FindControl<Button>(reportViewer, "Show details");
            if (showDetailsButton == null) return;
            Panel parentcontainer = showDetailsButton.Parent as Panel;
            Button refreshButton = new Button();
            refreshButton.Name = StringDecoder.LookupString(-310027230);
            refreshButton.Text = LocalizedResources.LocalizedString05();
            refreshButton.Left = showDetailsButton.Left;
            refreshButton.Width = showDetailsButton.Width;
            refreshButton.Height = showDetailsButton.Height;
            refreshButton.Top = parentcontainer.Height - refreshButton.Height;
            AddTaskButtonEvent(refreshButton, new EventHandler(refreshButton_Click));
            if (parentcontainer.Controls.Contains(refreshButton)) return;
            parentcontainer.Controls.Add(refreshButton);
            PerformSubscriptionPanelOffset(parentcontainer.Height + refreshButton.Margin.Bottom);

        }



        /// <summary>
        /// Added only for providers that support subscriptions, 3 pixels below the Show details
        /// button. The splitter offset is the new button's bottom edge plus 6.
        /// </summary>
        private void AddCreateSubscriptionButton()
        {
            if (!IsChangeReporterSubscriptionProvider()) return;
            Button actualshowbutton = FindControl<Button>(reportViewer, "Show details");
            if (actualshowbutton == null) return;

            Panel parentcontainer = actualshowbutton.Parent as Panel;
            if (parentcontainer == null) return;
            Button createSubscriptionButton = new Button();
            createSubscriptionButton.Name = "TextBoxCreateSubscription";
            createSubscriptionButton.Text = LocalizedResources.LocalizedString21();
            this.ToolTip_Subscription.SetToolTip(createSubscriptionButton, LocalizedResources.LocalizedString22());

            createSubscriptionButton.Left = actualshowbutton.Left;
            createSubscriptionButton.Top = actualshowbutton.Top + actualshowbutton.Height + 3;
            createSubscriptionButton.Width = actualshowbutton.Width;
            createSubscriptionButton.Height = actualshowbutton.Height;

            PerformSubscriptionPanelOffset(createSubscriptionButton.Top + createSubscriptionButton.Height + 6);
            AddTaskButtonEvent(createSubscriptionButton, new EventHandler(btnCreateSubscription_Click));
            
            if(!parentcontainer.Controls.Contains(createSubscriptionButton))
                parentcontainer.Controls.Add(createSubscriptionButton);
        }

        /// <summary>
        /// Setting the minimum size and the distance to the same value keeps the top pane from
        /// being dragged smaller than the added buttons.
        /// </summary>
        private void PerformSubscriptionPanelOffset(int topCoordinates)
        {
            SplitContainer splitcontainer = FindControl<SplitContainer>(reportViewer, "SplitContainer");
            splitcontainer.Panel1MinSize = topCoordinates;
            splitcontainer.SplitterDistance = topCoordinates;
        }



        /// <summary>
        /// Removing the handler before adding it keeps exactly one copy when this runs again for
        /// the same control.
        /// </summary>
        private void AddTaskButtonEvent(Control control, EventHandler events)
        {
            Control button = control;
            if (button != null && events != null)
            {
                control.Click -= events;
                control.Click += events;
            }
        }

        /// <summary>
        /// Depth-first search in child order. Returns the first control that has the given name and
        /// is also of type T, or null when none matches.
        /// </summary>
        private T FindControl<T>(Control parent, string name) where T : class
        {
            foreach (Control control in parent.Controls)
            {
                if (control.Name == name && control as T != null)
                    return control as T;
                T found = FindControl<T>(control, name);
                if (found != null)
                    return found;
            }
            return null;
        }



        #endregion

        #region Hyperlinks

        /// <summary>
        /// The target is URL-decoded before matching. When any filter matches it, Cancel stops the
        /// viewer's own navigation. Errors are shown in a message box rather than raised.
        /// </summary>
        private void reportViewer_Hyperlink(object sender, Microsoft.Reporting.WinForms.HyperlinkEventArgs e)
        {
            try
            {
                string link = HttpUtility.UrlDecode(e.Hyperlink);
                if (GetHyperlinkFilters().AnyMatches(link))
                    e.Cancel = true;
            }
            catch (Exception excp)
            {
                ErrorHandlerHelper.ErrorBox(LocalizedResources.LocalizedString01(), excp, this);
            }
        }

        /// <summary>
        /// Filters are added in this order: the navigation-link filter, then the provider-link
        /// filter.
        /// </summary>
        private FilterCollection GetHyperlinkFilters()
        {
            if (hyperlinkFilters_ == null)
            {
                hyperlinkFilters_ = new FilterCollection();
                hyperlinkFilters_.GetItems().Add(new FilterCollection.StringFilter(TryApplyNavigationLink));
                hyperlinkFilters_.GetItems().Add(new FilterCollection.StringFilter(TryHandleProviderLink));
            }
            return hyperlinkFilters_;
        }

        private bool TryApplyNavigationLink(string link)
        {
            return NavigationLinkParameterHelper.TryApplyLinkParameters(reportViewer, this, link);
        }

        private bool TryHandleProviderLink(string link)
        {
            return ProviderLinkHandler.TryHandleLink(view_.GetProviderReference(), this, link);
        }

        #endregion

        #region Error Report

        /// <summary>
        /// The shared handler receives RefreshReport as the action to continue with.
        /// </summary>
        private void reportViewer_ReportError(object sender, Microsoft.Reporting.WinForms.ReportErrorEventArgs e)
        {
            ReportErrorHandler.HandleReportError(new ReportErrorHandler.ContinueHandler(RefreshReport), this, e);
        }
        #endregion

        #region Sired objects
        /// <summary>
        /// Requires the provider's configurator to be the concrete ChangeReporterConfigurator; any
        /// other type makes the cast throw.
        /// </summary>
        private ChangeReporterConfiguration GetChangeReporterConfiguration()
        {
            return ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)view_.GetProviderReference().ChangeReporterConfigurator).Configuration;
        }

        private ReportSRSSettings GetSRSSettings()
        {
            return view_.GetReportsManager().SRSSettings;
        }
        #endregion

    }
}

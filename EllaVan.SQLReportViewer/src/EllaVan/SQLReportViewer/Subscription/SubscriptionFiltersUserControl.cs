/*
 * Lets the user pick a report's output format, edit its filter values and choose whether empty
 * reports are sent. The caller sets Report, ReportServerUrl, Mode and ReportParameters, then calls
 * LoadFilderControlsAsync. In Remote mode the worker fetches the rendering extensions; on
 * completion LoadFilterControls passes the stored settings to the inner filter control, loads it
 * and fills the format list. Edits from the combo box, checkbox and filter control all go through
 * OnUserInput, which raises DataChanged unless a programmatic load is running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;  
using Microsoft.Reporting.WinForms;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

using EllaVan.ChangeReporterProviderInterfaces;
using EllaVanLib;

namespace EllaVan.SQLReportViewer.Subscription
{
	/// <summary>
	/// Settings panel for a report's output format, its filters, and whether empty reports are
	/// sent. The format list is loaded on a background worker.
	/// </summary>
	public class SubscriptionFiltersUserControl : UserControl
	{
  
		#region Private Fields
		private System.ComponentModel.IContainer components;

		private Label lbExtensions;

		private CheckBox checkBox1;

		private Panel panel;
		private ComboBox comboBoxExtensions;
		/// <summary>
		/// Replaced with a new list by RetrieveLocalReportExtensions rather than filled in place,
		/// so a reference taken earlier from ReportExtensionList keeps the old entries.
		/// </summary>
		private List<AvailableReportExtension> extensions = new List<AvailableReportExtension>();
		private ReportFiltersUserControl reportFiltersUserControl1;
  
		#endregion //Private Fields
		/// <summary>
		/// Extensions are fetched only in Remote mode. In any other mode the list is left as it is.
		/// </summary>
		private ProcessingMode mode = ProcessingMode.Remote;
  
		#region Constructors
		public SubscriptionFiltersUserControl()
		{
			this.InitializeComponent();
		}
  
		#endregion  //Constructors
  
		#region Destructors
  
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
  
		#endregion //Destructors
  
		#region Methods
  
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			comboBoxExtensions = new System.Windows.Forms.ComboBox();
			lbExtensions = new System.Windows.Forms.Label();
			checkBox1 = new System.Windows.Forms.CheckBox();
			panel = new System.Windows.Forms.Panel();
			backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			reportFiltersUserControl1 = new EllaVan.SQLReportViewer.ReportFiltersUserControl();
			panel.SuspendLayout();
			this.SuspendLayout();
			//comboBoxExtensions
			comboBoxExtensions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			comboBoxExtensions.FormattingEnabled = true;
			comboBoxExtensions.Location = new System.Drawing.Point(343, 10);
			comboBoxExtensions.Name = StringDecoder.LookupString(-310050584);
			comboBoxExtensions.Size = new System.Drawing.Size(200, 21);
			comboBoxExtensions.TabIndex = 3;
			comboBoxExtensions.TextChanged += new EventHandler(this.OnUserInput);
			//lbExtensions
			lbExtensions.AutoSize = true;
			lbExtensions.Font = new System.Drawing.Font(StringDecoder.LookupString(-310031449), 9f, FontStyle.Regular, GraphicsUnit.Point, System.Convert.ToByte(204));
			lbExtensions.Location = new System.Drawing.Point(3, 12);
			lbExtensions.Name = StringDecoder.LookupString(-310050604);
			lbExtensions.Size = new System.Drawing.Size(128, 15);
			lbExtensions.TabIndex = 2;
			lbExtensions.Text = StringDecoder.LookupString(-310048968);
			//checkBox1
			checkBox1.AutoSize = true;
			checkBox1.Checked = true;
			checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			checkBox1.Font = new System.Drawing.Font(StringDecoder.LookupString(-310031449), 9f, FontStyle.Regular, GraphicsUnit.Point, System.Convert.ToByte(204));
			checkBox1.Location = new System.Drawing.Point(6, 41);
			checkBox1.Name = StringDecoder.LookupString(-310048986);
			checkBox1.Size = new System.Drawing.Size(167, 19);
			checkBox1.TabIndex = 4;
			checkBox1.Text = StringDecoder.LookupString(-310049023);
			checkBox1.UseVisualStyleBackColor = true;
			checkBox1.CheckedChanged += new EventHandler(this.OnUserInput);
			//panel
			panel.BackColor = System.Drawing.SystemColors.Control;
			panel.Controls.Add(this.checkBox1);
			panel.Controls.Add(this.comboBoxExtensions);
			panel.Controls.Add(this.lbExtensions);
			panel.Location = new System.Drawing.Point(0, 0);
			panel.Name = StringDecoder.LookupString(-310048927);
			panel.Size = new System.Drawing.Size(550, 78);
			panel.TabIndex = 1;
			//backgroundWorker1
			backgroundWorker1.WorkerReportsProgress = true;
			backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(backgroundWorker1_DoWork);
			backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(delegate(object sender, ProgressChangedEventArgs e)
			{
				if (ProgressChanged != null)
				{
					ProgressChanged(this, e);
				}
			} );
			backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object sender, RunWorkerCompletedEventArgs e)
			{
				Exception err = e.Error;
				if (e.Error == null)
				{
					try
					{
						this.LoadFilterControls();
						this.FillExensionDropDownList();
					}
					catch (Exception ex)
					{
						err = ex;
					}
				}
				this.ToggleControlEnability(err == null);
				if (this.InitializationCompleted != null)
				{
					this.InitializationCompleted(this, new InitializationCompletedEventArgs(err));
				}
			} );
			//reportFiltersUserControl1
			reportFiltersUserControl1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			reportFiltersUserControl1.AutoScroll = true;
			reportFiltersUserControl1.BackColor = System.Drawing.SystemColors.Control;
			reportFiltersUserControl1.FilterElementsInterval = 268;
			reportFiltersUserControl1.Location = new System.Drawing.Point(3, 78);
			reportFiltersUserControl1.Mode = Microsoft.Reporting.WinForms.ProcessingMode.Local;
			reportFiltersUserControl1.Name = StringDecoder.LookupString(-310026567);
			reportFiltersUserControl1.ParameterInfoCollection = null;
			reportFiltersUserControl1.ParametersSet = null;
			reportFiltersUserControl1.Report = null;
			reportFiltersUserControl1.ReportParametersHandler = null;
			reportFiltersUserControl1.ReportServerUrl = null;
			reportFiltersUserControl1.Size = new System.Drawing.Size(547, 206);
			reportFiltersUserControl1.TabIndex = 2;
			reportFiltersUserControl1.UseCachedMode = false;
			reportFiltersUserControl1.DataChanged += new EventHandler(this.OnUserInput);
			reportFiltersUserControl1.InitializationCompleted += new ReportFiltersUserControl.InitializationCompletedEventHandler(delegate(object sender, InitializationCompletedEventArgs e)
			{
				this.ToggleControlEnability(e.Error == null);
				if (e.Error != null)
				{
					MessageBox.Show(this, StringDecoder.LookupString(-310028056) + e.Error.Message, LocalizedResources.DialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Trace.TraceError(StringDecoder.LookupString(-310028056) + e.Error.ToString());
				}
				if (this.InitializationCompleted != null)
				{
					this.InitializationCompleted(this, new InitializationCompletedEventArgs(e.Error));
				}
			} );
			reportFiltersUserControl1.Load += delegate {};
			//SubscriptionFiltersUserControl
			this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.reportFiltersUserControl1);
			this.Controls.Add(this.panel);
			this.Name = StringDecoder.LookupString(-310048948);
			this.Size = new System.Drawing.Size(550, 284);
			this.SizeChanged += new EventHandler(delegate(object sender, EventArgs e)
			{
				this.comboBoxExtensions.Left = this.Width - comboBoxExtensions.Width;
			} );
			panel.ResumeLayout(false);
			panel.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion //Windows Form Designer generated code
  
		/// <summary>
		/// Raised only through OnUserInput, so it never fires for changes made while
		/// LoadFilterControls holds the modeChanging flag.
		/// </summary>
		public event EventHandler DataChanged;
		/// <summary>
		/// Raised after the background load completes and also when the inner filter control
		/// reports its own initialization, each time carrying that step's error or null.
		/// </summary>
		public event ReportFiltersUserControl.InitializationCompletedEventHandler InitializationCompleted;
		/// <summary>
		/// Forwarded from the worker, where the percentage is always 0 and UserState holds the
		/// status text.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged;
  
		public int FiltersElemntInterval
		{
			get
			{
				return this.reportFiltersUserControl1.FilterElementsInterval;
			}
			set
			{
				this.reportFiltersUserControl1.FilterElementsInterval = value;
			}
		}
  
		/// <summary>
		/// Held here only; the filter control receives it in
		/// SetPropertiesToReportFiltersUserControl during the next LoadFilterControls.
		/// </summary>
		public ReportParametersHandler ReportParametersHandler
		{
			get
			{
				return this.reportParametersHandler;
			}
			set
			{
				this.reportParametersHandler = value;
			}
		}

		public bool UseCachedMode
		{
			get
			{
				return this.reportFiltersUserControl1.UseCachedMode;
			}
			set
			{
				this.reportFiltersUserControl1.UseCachedMode = value;
			}
		}
  
		/// <summary>
		/// The combo box and checkbox sit inside panel, so disabling panel and the filter control
		/// locks every input.
		/// </summary>
		private void ToggleControlEnability(bool enable)
		{
			this.panel.Enabled = enable;
			this.reportFiltersUserControl1.Enabled = enable;
		}

		public List<AvailableReportExtension> ReportExtensionList
		{
			get
			{
				return this.extensions;
			}
		}
  
		/// <summary>
		/// Used only as the preferred item when the list is filled. It does not follow later picks
		/// in the combo box, which Extension reads directly.
		/// </summary>
		public AvailableReportExtension SelectedReportExtensionItem
		{
			get
			{
				return this.selectedExtension;
			}
			set
			{
				this.selectedExtension = value;
			}
		}
  
		public ProcessingMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				this.mode = value;
			}
		}
  
		/// <summary>
		/// Keeps the caller's selection when one is set; otherwise the first sorted extension is
		/// selected. With an empty list nothing is selected and Extension returns null.
		/// </summary>
		private void FillExensionDropDownList()
		{
			// Clearing first keeps repeated loads from adding the same extensions twice.
			this.comboBoxExtensions.Items.Clear();
			this.comboBoxExtensions.Items.AddRange(this.extensions.ToArray());
			if (this.SelectedReportExtensionItem != null)
			{
				this.comboBoxExtensions.SelectedItem = this.SelectedReportExtensionItem;
			} else {
				if (this.extensions.Count > 0)
				{
					this.comboBoxExtensions.SelectedItem = this.extensions[0];
				}
			}
		}
  
		/// <summary>
		/// The checkbox holds the inverse: checked means empty reports are not sent. The designer
		/// starts it checked, so the default is false.
		/// </summary>
		public bool SendEmptyReport
		{
			get
			{
				return !this.checkBox1.Checked;
			}
			set
			{
				this.checkBox1.Checked = !value;
			}
		}
  
		/// <summary>
		/// Connects to the server, then sets up a ServerReport for the report's path and keeps it
		/// in serverReport. Errors are traced and rethrown, so on the worker thread they reach
		/// RunWorkerCompleted as e.Error.
		/// </summary>
		private void RetrieveRemoteReportExtensions()
		{
			try {
				using (ReportServerClient rs = new ReportServerClient()) {
					rs.Connect(ReportServerUrl);
					ReportViewer reportViewer = new ReportViewer();
					this.serverReport = reportViewer.ServerReport;
					// -1 removes the request timeout for this server report.
					this.serverReport.Timeout = -1;
					serverReport.ReportServerUrl = new Uri(this.ReportServerUrl);
					serverReport.ReportPath = EllaVan.SQLReportViewer.SRSReporting.ReportSRSPath(this.Report);
				}
			} catch (Exception e) {
				Trace.TraceError(StringDecoder.LookupString(-310048863) + e.ToString());
				throw;
			}
		}
  
		private void RetrieveLocalReportExtensions()
		{
			// The renderer is kept in a field and the extension list comes from it for the current
			// Report.
			this.reportRenderer = new ReportRenderer(this.ReportServerUrl);
			this.extensions = this.reportRenderer.GetRenderingExtensions(this.Report, true);
			// The sort order decides which extension becomes the default in
			// FillExensionDropDownList.
			this.extensions.Sort();
		}
  
		/// <summary>
		/// Returns the filter control's live set, which includes user edits, unlike the value
		/// stored through ReportParameters.
		/// </summary>
		public ReportParametersSet RetrieveReportParameters()
		{
			return this.reportFiltersUserControl1.ParametersSet;
		}
  
		/// <summary>
		/// Write-only. It only reaches the filter control at the next LoadFilterControls.
		/// </summary>
		public ReportParametersSet ReportParameters
		{
			set
			{
				this.parametersSet = value;
			}
		}
  
		public AvailableReportExtension Extension
		{
			get
			{
				return comboBoxExtensions.SelectedItem as AvailableReportExtension;
			}
		}
  
		/// <summary>
		/// Reads the same inverted checkbox as SendEmptyReport.
		/// </summary>
		public bool SendIfEmpty
		{
			get
			{
				return !this.checkBox1.Checked;
			}
		}
  
		private bool ModeIsChanging()
		{
			return this.modeChanging;
		}
  
		private void SetModeChanging(bool changing)
		{
			this.modeChanging = changing;
		}
  
		public Report Report
		{
			get
			{
				return this.report;
			}
			set
			{
				this.report = value;
			}
		}
  
		public string ReportServerUrl
		{
			get
			{
				return this.reportServerUrlInternal;
			}
			set
			{
				// The URL is also passed to the filter control, so both use the same server.
				this.reportServerUrlInternal = value;
				this.reportFiltersUserControl1.ReportServerUrl = value;
			}
		}
  
		/// <summary>
		/// Work runs on the worker thread, and the controls are filled in RunWorkerCompleted on the
		/// UI thread. Calling this while the worker is busy throws InvalidOperationException.
		/// </summary>
		public void LoadFilderControlsAsync()
		{
			backgroundWorker1.RunWorkerAsync();
		}
  
		/// <summary>
		/// Runs before LoadFilters so the filter control builds its inputs from the current report,
		/// parameters and handler.
		/// </summary>
		private void SetPropertiesToReportFiltersUserControl()
		{
			this.reportFiltersUserControl1.ParametersSet = this.parametersSet;
			this.reportFiltersUserControl1.Report = this.Report;
			this.reportFiltersUserControl1.ReportParametersHandler = this.ReportParametersHandler;
		}
		
		public void LoadFilterControls()
		{
			// While this flag is set, programmatic control changes do not raise DataChanged. The
			// finally block clears it even on failure.
			this.SetModeChanging(true);
			try {
				this.SetPropertiesToReportFiltersUserControl();
				this.reportFiltersUserControl1.Mode = Mode;
				this.reportFiltersUserControl1.LoadFilters();
				// In Remote mode the extensions are fetched here again, synchronously on the
				// calling thread.
				if (Mode == ProcessingMode.Remote) {
					this.RetrieveRemoteReportExtensions();
					this.RetrieveLocalReportExtensions();
				}
				// Runs in every mode and fills the list from whatever extensions are held,
				// possibly an empty list.
				FillExensionDropDownList();
			} catch (Exception) {
				// Controls stay disabled after a failed load, so a partly filled panel cannot be
				// edited.
				this.ToggleControlEnability(false);
				throw;
			} finally {
				SetModeChanging(false);
			}
		}
		
		public void SetFilterFocus(string parameterName)
		{
			this.reportFiltersUserControl1.SetFocus(parameterName);
		}
		
		private void OnDataChanged()
		{
			if (this.DataChanged != null)
			{
				DataChanged(this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// Shared handler for the combo box, the checkbox and the filter control's DataChanged.
		/// </summary>
		private void OnUserInput(object sender, System.EventArgs e)
		{
			if (!ModeIsChanging())
			{
				OnDataChanged();
			}
		}
		
		/// <summary>
		/// Both steps run only in Remote mode. Progress text is passed on through ProgressChanged.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Any mode other than Remote does no work here, so completion moves straight to
			// LoadFilterControls.
			switch (Mode) {
				case ProcessingMode.Remote:
					backgroundWorker1.ReportProgress(0, StringDecoder.LookupString(-310048895));
					RetrieveRemoteReportExtensions();
					backgroundWorker1.ReportProgress(0, StringDecoder.LookupString(-310048797));
					RetrieveLocalReportExtensions();
					break;
			}
		}
		#region unsupported overrides
		/// <summary>
		/// InitializeComponent sets BackColor only after panel and reportFiltersUserControl1 are
		/// created; setting it earlier would hit null fields in this setter.
		/// </summary>
		public override Color BackColor {
			get {
				return base.BackColor;
			}
			// The colour is pushed to the child panels so the whole control uses one background.
			set {
				base.BackColor = value;
				this.panel.BackColor = value;
				this.reportFiltersUserControl1.BackColor = value;
			}
		}
		
		public override System.Drawing.Size MaximumSize {
			get {
				return base.MaximumSize;
			}
			set {
				base.MaximumSize = value;
			}
		}
		#endregion //unsupported overrides		
		#endregion //Methods
  
		#region Member Data
		/// <summary>
		/// Created in InitializeComponent with progress reporting on; it has no cancellation set
		/// up, so a started load runs to the end.
		/// </summary>
		private BackgroundWorker backgroundWorker1;
		private ReportParametersSet parametersSet;
		private Report report;
		private string reportServerUrlInternal;
		private ReportParametersHandler reportParametersHandler;
		#endregion //Member Data
  
		#region Private Fields
		private ReportRenderer reportRenderer;
		private AvailableReportExtension selectedExtension;
		private ServerReport serverReport;
		/// <summary>
		/// Set and cleared only by LoadFilterControls; while true, OnUserInput swallows change
		/// events.
		/// </summary>
		private bool modeChanging = false;
		#endregion //Private Fields
	}
}

namespace EllaVan.SQLReportViewer
{
    using EllaVan.SQLReportViewer.Subscription;

    using Microsoft.Reporting.WinForms;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// User control that shows the filters (parameters) of a report.
    /// </summary>
    public class ReportFiltersUserControl : UserControl
    {
        /// <summary>
        /// Represents the method that will handle the InitializationCompleted event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void InitializationCompletedEventHandler(object sender,InitializationCompletedEventArgs e);

        private IContainer components;
        private Label label1;
        private Label horizontalLine;
        private Panel filtersPanel;
        private BackgroundWorker backgroundWorker;
        private Label altLabel;
        private ReportParametersHandler parametersHandler;
        private Report report;
        private string reportServerUrl;
        private Dictionary<Label, Control> controlSet;
        private ProcessingMode mode;
        private ReportParametersSet parametersSet;
        /// <summary>
        /// When true, LoadParametersSet keeps an already loaded parameters set instead of reading
        /// the report again.
        /// </summary>
        private bool useCachedMode = false;
        private ReportParameterInfoCollection parameterInfoCollection;
        private ReportParameterReader parameterReader = new ReportParameterReader();
        /// <summary>
        /// Added to 268 to give a filter control's first Left. With the default 30 that is 298,
        /// before RefreshPanel moves the control to the right edge.
        /// </summary>
        private int filterElementsInterval = 30;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportFiltersUserControl()
        {
            InitializeComponent();
            // The label stays hidden until RefreshPanel finds that the report has no parameters.
            this.altLabel.Visible = false;
            this.altLabel.Location = new Point(10, 37);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.horizontalLine = new Label();
            this.filtersPanel = new Panel();
            this.altLabel = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.filtersPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font(StringDecoder.LookupString(-310031449), 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label1.Location = new Point(0, 0);
            this.label1.Name = StringDecoder.LookupString(-310023911);
            this.label1.Size = new Size(83, 15);
            this.label1.TabIndex = 7;
            this.label1.Text = StringDecoder.LookupString(-310023931);
            // 
            // horizontalLine
            // 
            this.horizontalLine.BorderStyle = BorderStyle.Fixed3D;
            this.horizontalLine.Location = new Point(94, 8);
            this.horizontalLine.Margin = new Padding(0);
            this.horizontalLine.Name = StringDecoder.LookupString(-310023830);
            this.horizontalLine.Size = new Size(290, 2);
            this.horizontalLine.TabIndex = 6;
            this.horizontalLine.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // filtersPanel
            // 
            this.filtersPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right));
            this.filtersPanel.AutoScroll = true;
            this.filtersPanel.BackColor = Color.Transparent;
            this.filtersPanel.Controls.Add(this.altLabel);
            this.filtersPanel.Location = new Point(10, 21);
            this.filtersPanel.Name = StringDecoder.LookupString(-310023846);
            this.filtersPanel.Size = new Size(374, 176);
            this.filtersPanel.TabIndex = 8;
            // 
            // altLabel
            // 
            this.altLabel.AutoSize = true;
            this.altLabel.Font = new Font(StringDecoder.LookupString(-310031449), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.altLabel.Location = new Point(10, 37);
            this.altLabel.Name = StringDecoder.LookupString(-310023866);
            this.altLabel.Size = new Size(245, 15);
            this.altLabel.TabIndex = 12;
            this.altLabel.Text = StringDecoder.LookupString(-310023765);
            this.altLabel.Visible = false;
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                this.backgroundWorker.ReportProgress(0, StringDecoder.LookupString(-310024132) + this.report.Name);
                this.LoadParametersSet();
            });
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                if (e.Error == null)
                    this.RefreshPanel();
                if (InitializationCompleted != null)
                    InitializationCompleted(this, new InitializationCompletedEventArgs(e.Error));
            });
            // 
            // ReportFiltersUserControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.horizontalLine);
            this.Controls.Add(this.filtersPanel);
            this.Name = StringDecoder.LookupString(-310023693);
            this.Size = new Size(390, 204);
            this.SizeChanged += new System.EventHandler(delegate(object sender, EventArgs e)
            {
                this.horizontalLine.Width = this.Width - this.horizontalLine.Left;
                this.filtersPanel.Width = this.Width - this.filtersPanel.Left;
            });
            this.filtersPanel.ResumeLayout(false);
            this.filtersPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Occurs when a filter value has changed.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Occurs when parameters initialization has started.
        /// </summary>
        public event EventHandler InitializationStarted;

        /// <summary>
        /// Occurs when parameters initialization has completed.
        /// </summary>
        public event InitializationCompletedEventHandler InitializationCompleted;

        /// <summary>
        /// Occurs when process of loading report's parameters has updated his status.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>
        /// If set to true, turns on the control filters cache. Gets or sets a flag that indicates whether usage of the filters cached is enabled.
        /// </summary>
        public bool UseCachedMode
        {
            get { return this.useCachedMode; }
            set { this.useCachedMode = value; }
        }

        /// <summary>
        /// Offset used when locating filter controls inside the filters panel.
        /// </summary>
        public int FilterElementsInterval
        {
            get { return this.filterElementsInterval; }
            set { this.filterElementsInterval = value; }
        }

        /// <summary>
        /// Set report parameters handler, report server URL and report
        /// </summary>
        /// <param name="parametersHandler">ReportParametersHandler</param>
        /// <param name="reportServerUrl">Report server URL</param>
        /// <param name="report">Report</param>
        private void SetReportParameters(ReportParametersHandler parametersHandler, string reportServerUrl, Report report)
        {
            this.parametersHandler = parametersHandler;
            this.reportServerUrl = reportServerUrl;
            this.report = report;
        }

        /// <summary>
        /// Gets or sets report parameters handler reference which realize control filters updating.
        /// </summary>
        public ReportParametersHandler ReportParametersHandler
        {
            get { return this.parametersHandler; }
            set { this.parametersHandler = value; }
        }

        /// <summary>
        /// Gets or sets the report server URL
        /// </summary>
        public string ReportServerUrl
        {
            get { return this.reportServerUrl; }
            set { this.reportServerUrl = value; }
        }

        /// <summary>
        /// Specifies report object which filters belongs to.
        /// </summary>
        public Report Report
        {
            get { return this.report; }
            set { this.report = value; }
        }

        /// <summary>
        /// Gets or sets the processing mode of the filter ReportViewer control report to display
        /// </summary>
        public Microsoft.Reporting.WinForms.ProcessingMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        /// <summary>
        /// Report parameter info collection
        /// </summary>
        public ReportParameterInfoCollection ParameterInfoCollection
        {
            get { return this.parameterInfoCollection; }
            set { this.parameterInfoCollection = value; }
        }

        /// <summary>
        /// Set focus for control by it's parameters name 
        /// </summary>
        /// <param name="parameterName">Control's parameter name</param>
        public void SetFocus(string parameterName)
        {
            // Relies on a filter control's Name matching the parameter name. An unknown name makes
            // the indexer return null, and Focus then throws.
            this.filtersPanel.Controls[parameterName].Focus();
            this.filtersPanel.Controls[parameterName].Select();
        }

        /// <summary>
        /// Gets report parameters instance which contain parameters values fro report 
        /// </summary>
        public ReportParametersSet ParametersSet
        {
            get
            {
                // Errors from loading or processing are traced and swallowed, so callers get null
                // instead of an exception. This includes a missing parameters handler.
                try
                {
                    // Loaded on first read only. After that the cached set is reused and current
                    // control values are read into it.
                    if (this.parametersSet == null)
                        this.parametersSet = this.GetParametersSet(this.Mode);
                    return this.parametersHandler.GetParametersByControlSet(this.parametersHandler.ProcessParameters(this.parametersSet), this.filtersPanel.Controls);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(StringDecoder.LookupString(-310023726) + ex.ToString());
                }
                return null;
            }
            set { this.parametersSet = value; }
        }

        /// <summary>
        /// Gets or sets whether the control and its filters panel size automatically.
        /// </summary>
        public override bool AutoSize
        {
            get { return base.AutoSize; }
            set
            {
                this.filtersPanel.AutoSize = value;
                base.AutoSize = value;
            }
        }

        private void GetControlSet(ReportParametersSet parametersSet)
        {
            this.controlSet = this.parametersHandler.GetControlSet(parametersSet);
        }

        private void RefreshPanel()
        {
            // Clear also removes altLabel, so the empty branch below adds it back before showing
            // it.
            this.filtersPanel.Controls.Clear();
            if (this.controlSet.Count > 0)
            {
                int top = 5;
                int panelWidth = this.filtersPanel.Width;
                Label label;
                Control control;
                foreach (KeyValuePair<Label, Control> pair in this.controlSet)
                {
                    label = pair.Key;
                    label.Left = 10;
                    // One pixel lower than the control so the label text lines up with the
                    // control's text.
                    label.Top = top + 1;
                    control = pair.Value;
                    control.Left = 268 + this.filterElementsInterval;
                    control.Top = top;
                    this.SubscribeToValueChanged(control);
                    // Each row starts 10 pixels below the previous control. For example, a
                    // 23-pixel control at top 5 puts the next row at 38.
                    top += control.Size.Height + 10;
                    this.filtersPanel.Controls.Add(label);
                    this.filtersPanel.Controls.Add(control);
                    // Final position: right-aligned with a 1-pixel gap. For example, a 374-pixel
                    // panel and a 120-pixel control give Left 253. AlignControlsToRightBorder then
                    // moves it in if a border or scrollbar takes width.
                    control.Left = panelWidth - control.Width - 1;
                }
                this.AlignControlsToRightBorder();
            }
            else
            {
                if (!this.filtersPanel.Controls.Contains(this.altLabel))
                    this.filtersPanel.Controls.Add(this.altLabel);
                this.altLabel.Visible = true;
            }
            // Stretches the line to end at the panel's right edge, whichever branch ran.
            this.horizontalLine.Width = this.filtersPanel.Width + this.filtersPanel.Left - this.horizontalLine.Left;
        }

        private void SubscribeToValueChanged(Control control)
        {
            if (control is TextBox)
            {
                control.TextChanged += new EventHandler(this.filter_ValueChanged);
            }
            else if (control is EllaVanLib.CNumericTextBox)
            {
                control.TextChanged += new EventHandler(this.filter_ValueChanged);
            }
            else if (control is ComboBox)
            {
                ComboBox comboBox = (ComboBox)control;
                int dropDownWidth = this.GetDropDownWidth(comboBox);
                if (dropDownWidth > 0)
                    comboBox.DropDownWidth = dropDownWidth;
                comboBox.SelectedIndexChanged += new EventHandler(this.filter_ValueChanged);
            }
            else if (control is DateTimePicker)
            {
                ((DateTimePicker)control).ValueChanged += new EventHandler(this.filter_ValueChanged);
            }
            else
            {
                EllaVan.SnapInLib.ICheckedComboBoxDataSource dataSource = control as EllaVan.SnapInLib.ICheckedComboBoxDataSource;
                if (dataSource != null)
                    dataSource.ValueChangedEvent += new EventHandler(this.filter_ValueChanged);
            }
        }

        /// <summary>
        /// Returns the pixel width of the widest item text, truncated to int. An empty list returns
        /// 0, and then the caller leaves DropDownWidth unchanged.
        /// </summary>
        private int GetDropDownWidth(ComboBox comboBox)
        {
            int maxWidth = 0;
            float width = 0f;
            foreach (object item in comboBox.Items)
            {
                width = comboBox.CreateGraphics().MeasureString(item.ToString(), comboBox.Font).Width;
                if (width > maxWidth)
                    maxWidth = (int)width;
            }
            return maxWidth;
        }

        /// <summary>
        /// Loads report filters in the background.
        /// </summary>
        public void LoadFiltersAsync()
        {
            // RunWorkerAsync throws InvalidOperationException if a load is already running.
            // InitializationStarted is raised only after the worker has started.
            this.backgroundWorker.RunWorkerAsync();
            if (InitializationStarted != null)
                InitializationStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Loads report filters and fills the filters panel.
        /// </summary>
        public void LoadFilters()
        {
            this.LoadParametersSet();
            this.RefreshPanel();
        }

        private void LoadParametersSet()
        {
            // Without cache mode the parameters are read again on every load. The control set is
            // always rebuilt from the current set.
            if (!this.useCachedMode || this.parametersSet == null)
                this.parametersSet = this.GetParametersSet(this.Mode);
            this.GetControlSet(this.parametersSet);
        }

        private ReportParametersSet GetParametersSet(ProcessingMode mode)
        {
            ReportParameterInfoCollection parameters = null;
            // Without a report there is nothing to read, so null is returned.
            if (this.Report == null)
                return null;
            // Local mode reads the report file at FullPath. Otherwise the parameters come from the
            // report server at ReportServerUrl.
            if (mode == ProcessingMode.Local)
                parameters = this.parameterReader.GetLocalParameters(this.Report.FullPath);
            else
                parameters = this.parameterReader.GetServerParameters(SRSReporting.ReportSRSPath(this.Report), this.ReportServerUrl);
            return new ReportParametersSet(parameters);
        }

        private void filter_ValueChanged(object sender, EventArgs e)
        {
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }

        /// <summary>
        /// Sets the length of the horizontal line.
        /// </summary>
        /// <param name="length">Line length</param>
        public void ChangeHorizLineLength(int length)
        {
            this.horizontalLine.Width = length;
            this.horizontalLine.Invalidate();
        }

        /// <summary>
        /// Moves filter controls to the right border of the filters panel.
        /// </summary>
        public void AlignControlsToRightBorder()
        {
            // Size minus ClientSize is the width taken by borders and a vertical scrollbar. When
            // the scrollbar shows, 10 more pixels are added. For example, 374 minus 357 plus 10
            // moves the controls left by 27. Labels keep their position.
            int offset = this.filtersPanel.Size.Width - this.filtersPanel.ClientSize.Width + (this.filtersPanel.VerticalScroll.Visible ? 10 : 0);
            if (offset != 0)
            {
                foreach (Control control in this.filtersPanel.Controls)
                {
                    if (!(control is Label))
                        control.Left -= offset;
                }
            }
        }

        /// <summary>
        /// Sets the padding of the main label line.
        /// </summary>
        /// <param name="padding">Padding</param>
        public void SetMainLabelPadding(int padding)
        {
            bool autoSize = this.AutoSize;
            // AutoSize is switched off so the width assignments below take effect. The caller's
            // setting is restored afterwards, and that also applies it to filtersPanel. The
            // control's own width is set first: its SizeChanged handler resizes the line and the
            // panel, so they are set after it.
            this.AutoSize = false;
            int rightBorder = this.GetControlsRightBorder();
            this.Width = rightBorder;
            this.horizontalLine.Width = this.GetControlsRightBorder() + this.filtersPanel.Left - this.horizontalLine.Left + padding;
            this.filtersPanel.Width = rightBorder;
            this.AutoSize = autoSize;
        }

        /// <summary>
        /// Gets the right border of the filter controls.
        /// </summary>
        /// <returns>Right border</returns>
        public int GetControlsRightBorder()
        {
            // Only non-label controls count, so a panel holding only labels, or nothing, returns
            // 0.
            int right = 0;
            foreach (Control control in this.filtersPanel.Controls)
            {
                if (!(control is Label) && control.Right > right)
                    right = control.Right;
            }
            return right;
        }
    }
}

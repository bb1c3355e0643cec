/*
 * Shows one file-system change-reporter session next to a previous session and produces an HTML or
 * CSV comparison report for a chosen server. Initialize stores the provider reference and both
 * sessions. It fills the server list and report-type choices, then either hides the action
 * controls or creates the report runner. Choosing a format in the save menu sets _formatReport and
 * starts two threads: one runs the runner, and one reads progress from shared memory and passes it
 * to the UI thread through Invoke. The end of a run goes through ActionsWhenGeneratingFinished,
 * which re-enables the buttons and opens the report file. GetFilePath builds the same path for
 * writing the report and for opening it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using sessioninterfaces;
using System.Diagnostics;
using EllaVanLib;
using EllaVanLib.SharedMemory;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Web;


namespace EllaVan.FSChangeReporterProvider
{
    /// <summary>
    /// Hosted through ISessionControl. It shows nothing useful until Initialize has been given the
    /// sessions.
    /// </summary>
    public class SessionUserControl : UserControl, sessioninterfaces.ISessionControl
    {
        /// <summary>
        /// Builds the controls only. Session data arrives later through Initialize.
        /// </summary>
        public SessionUserControl()
        {
            InitializeComponent();
        }

        #region Variables
        /// <summary>
        /// Set in Set_Session_Results_Data. It decides whether comReportType gets four items or
        /// two, and so how SelectReportServers turns the selected index into a ReportType.
        /// </summary>
        private bool _isFullVersion = false;

        private System.ComponentModel.IContainer components;
        #region Controls
        #region Labels
        private Label lbProviderLabel;
        private Label lbDirectoryLabel;
        private PictureBox pictureBoxStatus;
        private PictureBox pictureBoxMainIcon;
        private Label lbSessionTypeLabel;
        private Label lblResultLabel;
        #endregion Labels
        private ProgressBar prbGenerationProgress;
        private Label lblRepStatusDescription;
        private LinkLabel llbSaveAs;
        private Button btnStopReport;
        private Button btnRunReport;
        #region Computers & Results fields
        private Label lbComputerNameLabel;
        private Label lbStatusDescriptionLabel;
        private Label lbStatusDescription;
        private Label lbSessionEndTime;
        private ListView lvComputersList;
        private RichTextBox rtbMainErrorText;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        #endregion Computers & Results fields

        private Label lbStatusDescLabel;
        private ComboBox comReportType;
        #region DC
        private ComboBox comDC;
        private Label lblDomain;
        #endregion DC

        private Label lbStartTime;
        private Label lbStartTimeLabel;

        #region Menus
        private ContextMenuStrip saveAsDrop;
        private ToolStripMenuItem mnuHTML;
        private ToolStripMenuItem mnuCSV;
        private ContextMenuStrip mnuContextIsNotReady;
        private ToolStripMenuItem mnuHTML_NR;
        private ToolStripMenuItem mnuCSV_NR;
        #endregion Menus
        #endregion Controls

        /// <summary>
        /// The session being reported on. _prevSession is the baseline it is compared with, and
        /// both must be non-null before a runner is set up.
        /// </summary>
        private IChangeReporterSession _session;
        private IChangeReporterSession _prevSession;
        private EllaVan.ChangeReporterConfigurator.ProviderReference _providerReference;
        /// <summary>
        /// Cast from _session.ProviderInnerObject. Its ComputerList order matches the rows of
        /// lvComputersList and the items of comDC, so one index serves all three.
        /// </summary>
        private IComputerList _computers;
        /// <summary>
        /// Created in CreateSessionReportRunner and initialized again by SelectReportServers before
        /// each generation.
        /// </summary>
        private IChangeReporterSessionReportRunner _sessionRunner;
        /// <summary>
        /// Created fresh by each Generate_New_XOD_Report and aborted by btnStopReport_Click.
        /// </summary>
        internal Thread reportThread;
        internal Thread listenerThread;
        /// <summary>
        /// True after Show_XOD_Report had to start a generation because the file was missing, and
        /// false once it found the file.
        /// </summary>
        bool Depot_File = false;
        #endregion Variables

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. It also wires every event handler used below. The Abort button starts
        /// disabled, and the server list and report-type combo start hidden until
        /// Set_Session_Results_Data shows them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SessionUserControl));
            this.lbProviderLabel = new System.Windows.Forms.Label();
            this.lbDirectoryLabel = new System.Windows.Forms.Label();
            this.pictureBoxMainIcon = new System.Windows.Forms.PictureBox();
            this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
            this.lbSessionTypeLabel = new System.Windows.Forms.Label();
            this.lblResultLabel = new System.Windows.Forms.Label();
            this.prbGenerationProgress = new System.Windows.Forms.ProgressBar();
            this.lblRepStatusDescription = new System.Windows.Forms.Label();
            this.llbSaveAs = new System.Windows.Forms.LinkLabel();
            this.btnStopReport = new System.Windows.Forms.Button();
            this.btnRunReport = new System.Windows.Forms.Button();
            this.lbStatusDescriptionLabel = new System.Windows.Forms.Label();
            this.lbStatusDescription = new System.Windows.Forms.Label();
            this.lbSessionEndTime = new System.Windows.Forms.Label();
            this.lvComputersList = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.rtbMainErrorText = new System.Windows.Forms.RichTextBox();
            this.lbStatusDescLabel = new System.Windows.Forms.Label();
            this.comReportType = new System.Windows.Forms.ComboBox();
            this.lblDomain = new System.Windows.Forms.Label();
            this.comDC = new System.Windows.Forms.ComboBox();
            this.lbComputerNameLabel = new System.Windows.Forms.Label();
            this.lbStartTime = new System.Windows.Forms.Label();
            this.lbStartTimeLabel = new System.Windows.Forms.Label();
            this.saveAsDrop = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuHTML = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCSV = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContextIsNotReady = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuHTML_NR = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCSV_NR = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMainIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
            this.saveAsDrop.SuspendLayout();
            this.mnuContextIsNotReady.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbProviderLabel
            // 
            this.lbProviderLabel.AutoSize = true;
            this.lbProviderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbProviderLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lbProviderLabel.Location = new System.Drawing.Point(57, 28);
            this.lbProviderLabel.Name = "lbProviderLabel";
            this.lbProviderLabel.Size = new System.Drawing.Size(260, 21);
            this.lbProviderLabel.TabIndex = 133;
            this.lbProviderLabel.Text = "Current Session Name Label";
            // 
            // lbDirectoryLabel
            // 
            this.lbDirectoryLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lbDirectoryLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbDirectoryLabel.Location = new System.Drawing.Point(145, 39);
            this.lbDirectoryLabel.Name = "lbDirectoryLabel";
            this.lbDirectoryLabel.Size = new System.Drawing.Size(744, 10);
            this.lbDirectoryLabel.TabIndex = 132;
            this.lbDirectoryLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBoxMainIcon
            // 
            this.pictureBoxMainIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxMainIcon.Image")));
            this.pictureBoxMainIcon.Location = new System.Drawing.Point(3, 14);
            this.pictureBoxMainIcon.Name = "pictureBoxMainIcon";
            this.pictureBoxMainIcon.Size = new System.Drawing.Size(48, 48);
            this.pictureBoxMainIcon.TabIndex = 131;
            this.pictureBoxMainIcon.TabStop = false;
            // 
            // pictureBoxStatus
            // 
            this.pictureBoxStatus.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxStatus.Image")));
            this.pictureBoxStatus.Location = new System.Drawing.Point(180, 67);
            this.pictureBoxStatus.Name = "pictureBoxStatus";
            this.pictureBoxStatus.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxStatus.TabIndex = 150;
            this.pictureBoxStatus.TabStop = false;
            // 
            // lbSessionTypeLabel
            // 
            this.lbSessionTypeLabel.AutoSize = true;
            this.lbSessionTypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbSessionTypeLabel.ForeColor = System.Drawing.Color.Black;
            this.lbSessionTypeLabel.Location = new System.Drawing.Point(66, 136);
            this.lbSessionTypeLabel.Name = "lbSessionTypeLabel";
            this.lbSessionTypeLabel.Size = new System.Drawing.Size(75, 15);
            this.lbSessionTypeLabel.TabIndex = 146;
            this.lbSessionTypeLabel.Text = "Session type";
            // 
            // lblResultLabel
            // 
            this.lblResultLabel.AutoSize = true;
            this.lblResultLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblResultLabel.ForeColor = System.Drawing.Color.Black;
            this.lblResultLabel.Location = new System.Drawing.Point(66, 337);
            this.lblResultLabel.Name = "lblResultLabel";
            this.lblResultLabel.Size = new System.Drawing.Size(184, 15);
            this.lblResultLabel.TabIndex = 145;
            this.lblResultLabel.Text = "Message produced when running";
            // 
            // prbGenerationProgress
            // 
            this.prbGenerationProgress.Location = new System.Drawing.Point(69, 561);
            this.prbGenerationProgress.Name = "prbGenerationProgress";
            this.prbGenerationProgress.Size = new System.Drawing.Size(385, 23);
            this.prbGenerationProgress.TabIndex = 6;
            // 
            // lblRepStatusDescription
            // 
            this.lblRepStatusDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRepStatusDescription.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblRepStatusDescription.Location = new System.Drawing.Point(0, 315);
            this.lblRepStatusDescription.Name = "lblRepStatusDescription";
            this.lblRepStatusDescription.Size = new System.Drawing.Size(886, 2);
            this.lblRepStatusDescription.TabIndex = 142;
            this.lblRepStatusDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // llbSaveAs
            // 
            this.llbSaveAs.AutoSize = true;
            this.llbSaveAs.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.llbSaveAs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(102)))), ((int)(((byte)(204)))));
            this.llbSaveAs.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.llbSaveAs.Location = new System.Drawing.Point(66, 610);
            this.llbSaveAs.Name = "llbSaveAs";
            this.llbSaveAs.Size = new System.Drawing.Size(67, 15);
            this.llbSaveAs.TabIndex = 7;
            this.llbSaveAs.TabStop = true;
            this.llbSaveAs.Text = "Save report";
            this.llbSaveAs.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llbSaveAs_LinkClicked);
            // 
            // btnStopReport
            // 
            this.btnStopReport.Enabled = false;
            this.btnStopReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnStopReport.Location = new System.Drawing.Point(205, 508);
            this.btnStopReport.Name = "btnStopReport";
            this.btnStopReport.Size = new System.Drawing.Size(75, 23);
            this.btnStopReport.TabIndex = 5;
            this.btnStopReport.Text = "Abort";
            this.btnStopReport.UseVisualStyleBackColor = true;
            this.btnStopReport.Click += new System.EventHandler(this.btnStopReport_Click);
            // 
            // btnRunReport
            // 
            this.btnRunReport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnRunReport.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRunReport.Location = new System.Drawing.Point(69, 508);
            this.btnRunReport.Name = "btnRunReport";
            this.btnRunReport.Size = new System.Drawing.Size(75, 23);
            this.btnRunReport.TabIndex = 4;
            this.btnRunReport.Text = "Save As";
            this.btnRunReport.UseVisualStyleBackColor = true;
            this.btnRunReport.Click += new System.EventHandler(this.btnRunReport_Click);
            // 
            // lbStatusDescriptionLabel
            // 
            this.lbStatusDescriptionLabel.AutoSize = true;
            this.lbStatusDescriptionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbStatusDescriptionLabel.ForeColor = System.Drawing.Color.Black;
            this.lbStatusDescriptionLabel.Location = new System.Drawing.Point(66, 236);
            this.lbStatusDescriptionLabel.Name = "lbStatusDescriptionLabel";
            this.lbStatusDescriptionLabel.Size = new System.Drawing.Size(48, 15);
            this.lbStatusDescriptionLabel.TabIndex = 136;
            this.lbStatusDescriptionLabel.Text = "Status";
            // 
            // lbStatusDescription
            // 
            this.lbStatusDescription.AutoSize = true;
            this.lbStatusDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lbStatusDescription.Location = new System.Drawing.Point(202, 67);
            this.lbStatusDescription.Name = "lbStatusDescription";
            this.lbStatusDescription.Size = new System.Drawing.Size(48, 15);
            this.lbStatusDescription.TabIndex = 135;
            this.lbStatusDescription.Text = "Status description";
            // 
            // lbSessionEndTime
            // 
            this.lbSessionEndTime.AutoSize = true;
            this.lbSessionEndTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbSessionEndTime.ForeColor = System.Drawing.Color.Black;
            this.lbSessionEndTime.Location = new System.Drawing.Point(66, 67);
            this.lbSessionEndTime.Name = "lbSessionEndTime";
            this.lbSessionEndTime.Size = new System.Drawing.Size(87, 15);
            this.lbSessionEndTime.TabIndex = 134;
            this.lbSessionEndTime.Text = "End time";
            // 
            // lvComputersList
            // 
            this.lvComputersList.AllowColumnReorder = true;
            this.lvComputersList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.lvComputersList.FullRowSelect = true;
            this.lvComputersList.GridLines = true;
            this.lvComputersList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvComputersList.HideSelection = false;
            this.lvComputersList.Location = new System.Drawing.Point(180, 136);
            this.lvComputersList.MultiSelect = false;
            this.lvComputersList.Name = "lvComputersList";
            this.lvComputersList.ShowGroups = false;
            this.lvComputersList.Size = new System.Drawing.Size(548, 85);
            this.lvComputersList.TabIndex = 0;
            this.lvComputersList.UseCompatibleStateImageBehavior = false;
            this.lvComputersList.View = System.Windows.Forms.View.Details;
            this.lvComputersList.Visible = false;
            this.lvComputersList.SelectedIndexChanged += new System.EventHandler(this.lvComputersList_SelectedIndexChanged);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Domain Controller Name";
            this.columnHeader3.Width = 274;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Results";
            this.columnHeader4.Width = 242;
            // 
            // rtbMainErrorText
            // 
            this.rtbMainErrorText.Location = new System.Drawing.Point(180, 236);
            this.rtbMainErrorText.Name = "rtbMainErrorText";
            this.rtbMainErrorText.ReadOnly = true;
            this.rtbMainErrorText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtbMainErrorText.Size = new System.Drawing.Size(548, 70);
            this.rtbMainErrorText.TabIndex = 1;
            this.rtbMainErrorText.Text = "";
            this.rtbMainErrorText.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.rtbComputerErrorText_LinkClicked);
            // 
            // lbStatusDescLabel
            // 
            this.lbStatusDescLabel.AutoSize = true;
            this.lbStatusDescLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.lbStatusDescLabel.ForeColor = System.Drawing.Color.Black;
            this.lbStatusDescLabel.Location = new System.Drawing.Point(66, 435);
            this.lbStatusDescLabel.Name = "lbStatusDescLabel";
            this.lbStatusDescLabel.Size = new System.Drawing.Size(60, 15);
            this.lbStatusDescLabel.TabIndex = 154;
            this.lbStatusDescLabel.Text = "Report type";
            this.lbStatusDescLabel.Visible = false;
            // 
            // comReportType
            // 
            this.comReportType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comReportType.FormattingEnabled = true;
            this.comReportType.Location = new System.Drawing.Point(180, 433);
            this.comReportType.Name = "comReportType";
            this.comReportType.Size = new System.Drawing.Size(274, 21);
            this.comReportType.TabIndex = 3;
            this.comReportType.Visible = false;
            this.comReportType.SelectedIndexChanged += new System.EventHandler(this.comReportType_SelectedIndexChanged);
            // 
            // lblDomain
            // 
            this.lblDomain.AutoSize = true;
            this.lblDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblDomain.Location = new System.Drawing.Point(66, 384);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Size = new System.Drawing.Size(82, 15);
            this.lblDomain.TabIndex = 156;
            this.lblDomain.Text = "Domain";
            // 
            // comDC
            // 
            this.comDC.FormattingEnabled = true;
            this.comDC.Location = new System.Drawing.Point(180, 382);
            this.comDC.Name = "comDC";
            this.comDC.Size = new System.Drawing.Size(274, 21);
            this.comDC.TabIndex = 2;
            // 
            // lbComputerNameLabel
            // 
            this.lbComputerNameLabel.AutoSize = true;
            this.lbComputerNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbComputerNameLabel.ForeColor = System.Drawing.Color.Black;
            this.lbComputerNameLabel.Location = new System.Drawing.Point(66, 540);
            this.lbComputerNameLabel.Name = "lbComputerNameLabel";
            this.lbComputerNameLabel.Size = new System.Drawing.Size(0, 15);
            this.lbComputerNameLabel.TabIndex = 144;
            this.lbComputerNameLabel.Visible = false;
            // 
            // lbStartTime
            // 
            this.lbStartTime.AutoSize = true;
            this.lbStartTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lbStartTime.ForeColor = System.Drawing.Color.Black;
            this.lbStartTime.Location = new System.Drawing.Point(66, 100);
            this.lbStartTime.Name = "lbStartTime";
            this.lbStartTime.Size = new System.Drawing.Size(37, 15);
            this.lbStartTime.TabIndex = 157;
            this.lbStartTime.Text = "Time";
            // 
            // lbStartTimeLabel
            // 
            this.lbStartTimeLabel.AutoSize = true;
            this.lbStartTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.lbStartTimeLabel.Location = new System.Drawing.Point(177, 100);
            this.lbStartTimeLabel.Name = "lbStartTimeLabel";
            this.lbStartTimeLabel.Size = new System.Drawing.Size(152, 15);
            this.lbStartTimeLabel.TabIndex = 158;
            this.lbStartTimeLabel.Text = "September 19, 2012 03:41:49";
            // 
            // saveAsDrop
            // 
            this.saveAsDrop.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHTML,
            this.mnuCSV});
            this.saveAsDrop.Name = "showMenu";
            this.saveAsDrop.Size = new System.Drawing.Size(146, 48);
            // 
            // mnuHTML
            // 
            this.mnuHTML.Name = "mnuHTML";
            this.mnuHTML.Size = new System.Drawing.Size(152, 22);
            this.mnuHTML.Text = "Web page (.htm)";
            this.mnuHTML.Click += new System.EventHandler(this.mnuHTML_Click);
            // 
            // mnuCSV
            // 
            this.mnuCSV.Name = "mnuCSV";
            this.mnuCSV.Size = new System.Drawing.Size(145, 22);
            this.mnuCSV.Text = "CSV file (.csv)";
            this.mnuCSV.Click += new System.EventHandler(this.mnuCSV_Click);
            // 
            // mnuContextIsNotReady
            // 
            this.mnuContextIsNotReady.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHTML_NR,
            this.mnuCSV_NR});
            this.mnuContextIsNotReady.Name = "showMenu";
            this.mnuContextIsNotReady.Size = new System.Drawing.Size(153, 70);
            // 
            // mnuHTML_NR
            // 
            this.mnuHTML_NR.Name = "mnuHTML_NR";
            this.mnuHTML_NR.Size = new System.Drawing.Size(152, 22);
            this.mnuHTML_NR.Text = "Web page (.htm)";
            this.mnuHTML_NR.Click += new System.EventHandler(this.mnuHTML_NR_Click);
            // 
            // mnuCSV_NR
            // 
            this.mnuCSV_NR.Name = "mnuCSV_NR";
            this.mnuCSV_NR.Size = new System.Drawing.Size(152, 22);
            this.mnuCSV_NR.Text = "CSV file (.csv)";
            this.mnuCSV_NR.Click += new System.EventHandler(this.mnuCSV_NR_Click);
            // 
            // SessionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lbStartTimeLabel);
            this.Controls.Add(this.lbStartTime);
            this.Controls.Add(this.comDC);
            this.Controls.Add(this.lblDomain);
            this.Controls.Add(this.comReportType);
            this.Controls.Add(this.lbStatusDescLabel);
            this.Controls.Add(this.lvComputersList);
            this.Controls.Add(this.rtbMainErrorText);
            this.Controls.Add(this.pictureBoxStatus);
            this.Controls.Add(this.lbSessionTypeLabel);
            this.Controls.Add(this.lblResultLabel);
            this.Controls.Add(this.lbComputerNameLabel);
            this.Controls.Add(this.prbGenerationProgress);
            this.Controls.Add(this.lblRepStatusDescription);
            this.Controls.Add(this.llbSaveAs);
            this.Controls.Add(this.btnStopReport);
            this.Controls.Add(this.btnRunReport);
            this.Controls.Add(this.lbStatusDescriptionLabel);
            this.Controls.Add(this.lbStatusDescription);
            this.Controls.Add(this.lbSessionEndTime);
            this.Controls.Add(this.lbProviderLabel);
            this.Controls.Add(this.lbDirectoryLabel);
            this.Controls.Add(this.pictureBoxMainIcon);
            this.Name = "SessionUserControl";
            this.Size = new System.Drawing.Size(844, 661);
            this.Load += new System.EventHandler(this.User_Control_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMainIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
            this.saveAsDrop.ResumeLayout(false);
            this.mnuContextIsNotReady.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Properties

        /// <summary>
        /// Holds the enum's zero value until a save menu item sets it. It feeds both the file-name
        /// suffix and the runner's inner data, so it must be set before GetFilePath is called for a
        /// report.
        /// </summary>
        FSCRLib.EmailReportDisposition _formatReport;

        public FSCRLib.EmailReportDisposition ReportFormat
        {
            get { return _formatReport; }
        }

        #endregion Properties

        #region Methods

        #region Different states of the whole GUI
        /// <summary>
        /// Fills the server list, the report types and the status line.
        /// </summary>
        private void show_GUI()
        {
            Set_Session_Results_Data();
        }
        /// <summary>
        /// Fills the general data first, then hides every action control so that only the read-only
        /// information remains.
        /// </summary>
        private void hide_GUI()
        {
            Set_General_Session_Data(); Set_No_GUI();
        }

        /// <summary>
        /// Writes the session type and name and a placeholder error text. It then either shows the
        /// session's own error text or selects the first server row.
        /// </summary>
        private void Set_General_Session_Data()
        {
            lbSessionTypeLabel.Text = string.Format("{0}", this._session.ManagedObjectType);

            lbProviderLabel.Text = string.Format(ResourcesEx.SessionLabel, this._session.Name);

            rtbMainErrorText.Text = StringResources.ResourceString12();

            // Status text and icon are refreshed only while a status image is present.
            if (pictureBoxStatus.Image != null)
            {
                lbStatusDescription.Text = GetStatusDescriptionFromStatus();
                pictureBoxStatus.Image = GetStatusPictureFromStatus();
            }

            // The session-level error is shown only when no servers were listed in comDC.
            // Whitespace is trimmed first, then CR and LF.
            if (this._session.ErrorText != null)
                if ((this._session.ErrorText.Trim().Trim(new char[] { '\r', '\n' }) != string.Empty) && comDC.Items.Count == 0)
                {
                    rtbMainErrorText.Text = this._session.ErrorText.Trim().Trim(new char[] { '\r', '\n' });
                    return;
                }

            // Needs at least one row. Selecting it raises lvComputersList_SelectedIndexChanged,
            // which replaces the placeholder with that server's error text.
            lvComputersList.Items[0].Selected = true;

        }

        /// <summary>
        /// Adds one list row and one comDC entry per computer, in ComputerList order. It then fills
        /// the report types and sets the status text and icon.
        /// </summary>
        private void Set_Session_Results_Data()
        {
            lbSessionTypeLabel.Text = string.Format("{0}", this._session.ManagedObjectType);

            lbProviderLabel.Text = string.Format(ResourcesEx.SessionLabel, this._session.Name);

            // Cleared here and set again from the session status at the end of this method.
            pictureBoxStatus.Image = null;
            lbStatusDescription.Text = string.Empty;

            this._computers = (IComputerList)this._session.ProviderInnerObject;

            if (this._computers.ComputerList.Count > 0)
                for (int i = 0; i < this._computers.ComputerList.Count; i++)
                {
                    ListViewItem listViewItem = new ListViewItem();

                    listViewItem.Text = this._computers.ComputerList[i].Name;

                    ListViewItem.ListViewSubItem listViewItemSub = new ListViewItem.ListViewSubItem();
                    // The second column shows the status enum name without its first two
                    // characters.
                    listViewItemSub.Text = this._computers.ComputerList[i].Status.ToString().Substring(2);

                    listViewItem.SubItems.Add(listViewItemSub);

                    lvComputersList.Items.Add(listViewItem);

                    // Same order as the list rows, so comDC.SelectedIndex indexes ComputerList
                    // directly.
                    this.comDC.Items.Add(this._computers.ComputerList[i].Name);
                }

            lvComputersList.Visible = true;
            lbStatusDescLabel.Visible = true;
            comReportType.Visible = true;

            _isFullVersion = FullVersionChecker.MBProividerFullVersion(sessioninterfaces.eSessionProvider.FS);

            // Item order matters. Index 3 (the fourth item, full version only) is mapped to
            // ReportType value 4 in CreateSessionReportRunner and SelectReportServers, and every
            // other index is used as is.
            if (_isFullVersion)
            {
                comReportType.Items.Add(StringResources.ResourceString14());
                comReportType.Items.Add(StringResources.ResourceString04());
                comReportType.Items.Add(StringResources.ResourceString15());
                comReportType.Items.Add(StringResources.ResourceString05());
            }
            else
            {
                comReportType.Items.Add(StringResources.ResourceString14());
                comReportType.Items.Add(StringResources.ResourceString15());
            }

            // Left at -1 when there are no servers, which makes SelectReportServers return false.
            if (this.comDC.Items.Count > 0) this.comDC.SelectedIndex = 0;

            // Always valid, since at least two items were added above.
            this.comReportType.SelectedIndex = 0;

            lbStatusDescription.Text = GetStatusDescriptionFromStatus();
            pictureBoxStatus.Image = GetStatusPictureFromStatus();
        }

        /// <summary>
        /// Hides the controls that start or save a report. The list, the error text and the labels
        /// stay as they are.
        /// </summary>
        private void Set_No_GUI()
        {
            lblDomain.Visible = false;
            lbComputerNameLabel.Visible = false;
            lblResultLabel.Visible = false;
            btnRunReport.Visible = false;
            btnStopReport.Visible = false;
            lbStatusDescLabel.Visible = false;
            prbGenerationProgress.Visible = false;
            llbSaveAs.Visible = false;
            llbSaveAs.Hide();
            comDC.Visible = false;
            comReportType.Visible = false;
        }

        /// <summary>
        /// Completed, Warning, Aborted and Unfinished map to text. Any other status gives an empty
        /// string.
        /// </summary>
        private string GetStatusDescriptionFromStatus()
        {
            string description = string.Empty;

            switch (this._session.Status)
            {
                case SessionStatus.Completed:
                    description = ResourcesEx.SuccessStatus;
                    break;
                case SessionStatus.Warning:
                    description = ResourcesEx.WarningStatus;
                    break;
                case SessionStatus.Aborted:
                    description = ResourcesEx.ErrorStatus;
                    break;
                case SessionStatus.Unfinished:
                    description = ResourcesEx.ErrorStatus;
                    break;
            }

            return description;
        }

        /// <summary>
        /// Starts from the success image, so a status not listed below still shows that icon.
        /// </summary>
        private Image GetStatusPictureFromStatus()
        {
            Image picture = ResourcesEx.Success;

            switch (this._session.Status)
            {
                case SessionStatus.Completed:
                    picture = ResourcesEx.Success;
                    break;
                case SessionStatus.Warning:
                    picture = ResourcesEx.Warning;
                    break;
                case SessionStatus.Unfinished:
                    picture = ResourcesEx.Error;
                    break;
                case SessionStatus.Aborted:
                    picture = ResourcesEx.Error;
                    break;
            }

            return picture;
        }
        #endregion Different states of the whole GUI

        #region Report Runner
        /// <summary>
        /// Gets a runner from the provider and initializes it with the current file path and report
        /// type. It relies on comDC and comReportType already having a selection, because
        /// GetFilePath reads both.
        /// </summary>
        private void CreateSessionReportRunner()
        {
            _sessionRunner = ProviderReference.ProviderInterfaces.Provider.InitializeSessionReportRunner((EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderClientProxy)_providerReference);

            string path = GetFilePath();

            int reportType = comReportType.SelectedIndex;
            // With four items, index 3 becomes ReportType 4 and value 3 is never produced. With
            // two items the index passes through unchanged.
            if (reportType == 3)
                reportType = 4;

            FSCRLib.ReportViewerInnerData innerData = new FSCRLib.ReportViewerInnerData();
            innerData.ReportFormat = _formatReport;
            innerData.ReportType = (sessioninterfaces.ReportType)reportType;

            _sessionRunner.Initialize(_prevSession, _session, path, DateTime.MinValue, DateTime.MinValue, innerData);
        }

        /// <summary>
        /// False when the runner could not be set up for the chosen server; no report is run then.
        /// </summary>
        private bool PrepareSessionReportRunner()
        {
            return SelectReportServers();
        }

        /// <summary>
        /// Points both sessions' computer lists at the server chosen in comDC, matched by name in
        /// the previous session. It then initializes the runner with the report type and path. It
        /// returns false if there is no server selection, either session is missing, or the
        /// previous session has no server with that name.
        /// </summary>
        private bool SelectReportServers()
        {
            if ((this._computers == null) || (comDC.SelectedIndex == -1))
                return false;

            if ((this._prevSession == null) || (this._session == null))
                return false;

            int index = comDC.SelectedIndex;

            // Sets the server name and dump path that the runner reads from the current session.
            this._computers.SelectServer = this._computers.ComputerList[index].Name;
            this._computers.SelectDump = this._computers.ComputerList[index].PathDump;

            // The previous session's servers may be in a different order, so they are matched by
            // name rather than by index.
            IComputerList prevComputers = (IComputerList)this._prevSession.ProviderInnerObject;
            IComputer prevComputer = FindPreviousComputer(prevComputers, this._computers.ComputerList[index]);

            if (prevComputer != null)
            {
                prevComputers.SelectServer = prevComputer.Name;
                prevComputers.SelectDump = prevComputer.PathDump;
            }
            else
            {
                // The previous session has no server with this name. The runner keeps whatever
                // settings it had before this call, so no report is run.
                MessageBox.Show(StringResources.ResourceString11(), StringResources.ResourceString03(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Default used by the two-item list for any index other than 1.
            sessioninterfaces.ReportType reportType = sessioninterfaces.ReportType.DiscretionaryAccess;

            // The full version passes the combo index on as in CreateSessionReportRunner: the
            // fourth type (index 3) is ReportType value 4. The two-item list maps index 1 to
            // NonUniqueAccess and anything else to DiscretionaryAccess.
            if (_isFullVersion)
                reportType = (sessioninterfaces.ReportType)(comReportType.SelectedIndex == 3 ? 4 : comReportType.SelectedIndex);
            else if (comReportType.SelectedIndex == 1)
                reportType = sessioninterfaces.ReportType.NonUniqueAccess;

            FSCRLib.ReportViewerInnerData innerData = new FSCRLib.ReportViewerInnerData();
            innerData.ReportFormat = _formatReport;
            innerData.ReportType = reportType;

            _sessionRunner.Initialize(_prevSession, _session, GetFilePath(), DateTime.MinValue, DateTime.MinValue, innerData);
            return true;
        }

        /// <summary>
        /// Matches a computer of the current session against the previous session by its name.
        /// </summary>
        private IComputer FindPreviousComputer(IComputerList prevComputers, IComputer computer)
        {
            return FindComputerByName(prevComputers, computer.Name);
        }

        /// <summary>
        /// Linear search with a case-sensitive string comparison. It returns the first match, or
        /// null when none matches or the list is empty.
        /// </summary>
        private IComputer FindComputerByName(IComputerList computers, string name)
        {
            foreach (IComputer computer in computers.ComputerList)
            {
                if (computer.Name == name)
                    return computer;
            }

            return null;
        }
        #endregion Report Runner
        #endregion Methods

        #region Dynamic Data Generation
        #region ReportingThread & PBar Listener
        #region ReportingThread
        /// <summary>
        /// Body of reportThread. A ThreadAbortException is swallowed because btnStopReport_Click
        /// aborts this thread and then reports the unsuccessful result itself. A failure inside the
        /// fallback notification is also ignored.
        /// </summary>
        public void ReportingVoidForThread()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                _sessionRunner.Run();

                // The success flag is true only when the runner ends Completed. An exception from
                // Run raises an unsuccessful completion; an abort raises none here.
                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(_sessionRunner.Status == SessionReportRunnerStatus.Completed));
            }
            catch (ThreadAbortException) { }
            catch { try { ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false)); } catch { } }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }
        #endregion ReportingThread
        #region PBPing
        /// <summary>
        /// Body of listenerThread. It builds a ReportGenerator bound to this provider's shared
        /// progress values and forwards each change to prBarGen. It returns when
        /// Progressed_Reporting returns.
        /// </summary>
        public void RunPBListener()
        {
            ReportGenerator rg = new ReportGenerator();

            rg.FrequencyOfQueryToPB = 0;

            rg.pbar_values = Shared_Methods.GetProviderVariable(this._session.Provider);

            rg.PercentCompletedChanged += new
                EllaVanLib.SharedMemory.ReportGenerator.PercentCompletedChangedEventHandler
                                                   ((sender, e) =>
                                                   {

                                                       // Off the UI thread the event's own values are
                                                       // marshalled through Invoke. On the UI thread a
                                                       // fixed label, a 0 to 100 range and an empty style
                                                       // are used instead.
                                                       if (this.InvokeRequired)
                                                       {
                                                           this.Invoke(new ProgressUpdateHandler(prBarGen), new object[] { e.PercentCompleted, e.Status, e.PB_min, e.PB_max, e.pbStyle });
                                                       }
                                                       else
                                                       {
                                                           prBarGen(e.PercentCompleted, GlobalVariables.Initializing_Data_Collection_Label, 0, 100, string.Empty);
                                                       }
                                                   });
            rg.Progressed_Reporting();
        }
        #endregion PBPing
        #endregion ReportingThread & PBar Listener

        #region Delegates
        private delegate void ReportResultHandler(EllaVanLib.SharedMemory.ReportResultEventArgs e);

        private delegate void ProgressUpdateHandler(int a, string b, int min, int max, string s);
        #endregion Delegates

        #region Background Completion
        /// <summary>
        /// Called from reportThread and from the Abort handler on the UI thread. Invoke makes
        /// Second always run on the UI thread.
        /// </summary>
        public void ActionsWhenGeneratingFinished(object sender, EllaVanLib.SharedMemory.ReportResultEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ReportResultHandler(Second), new object[] { e });
            }
            else
            {
                Second(e);
            }
        }
        /// <summary>
        /// Clears the shared progress flag that Generate_New_XOD_Report set, and restores the
        /// buttons. It shows the runner's error text on Failed or Error. On Completed it opens the
        /// report through Show_XOD_Report, then resets the progress bar.
        /// </summary>
        private void Second(ReportResultEventArgs e)
        {
            ReportGenerator.Check_Progress_and_Status = false;

            // The result text is written, but the label is hidden a few lines below.
            if (e.isxod)
                this.lbComputerNameLabel.Text = StringResources.ResourceString02();
            else
                this.lbComputerNameLabel.Text = StringResources.ResourceString13();

            Cursor.Current = Cursors.Default;

            btnRunReport.Enabled = true;
            this.llbSaveAs.Enabled = true;
            // Keeps Abort the opposite of the run button: enabled only while a generation runs.
            btnStopReport.Enabled = !btnRunReport.Enabled;

            lbComputerNameLabel.Hide();

            if ((_sessionRunner.Status == SessionReportRunnerStatus.Failed) || (_sessionRunner.Status == SessionReportRunnerStatus.Error))
            {
                MessageBox.Show(this, _sessionRunner.errorText, ResourcesEx.MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (_sessionRunner.Status == SessionReportRunnerStatus.Completed)
            {
                Show_XOD_Report();
            }

            prbGenerationProgress.Style = ProgressBarStyle.Blocks;
            prbGenerationProgress.Value = prbGenerationProgress.Minimum;
            prbGenerationProgress.Refresh();

        }
        #endregion Background Completion
        #region prBarGen
        /// <summary>
        /// Applies one progress update. Min and Max are set before Value so that the value is
        /// checked against the new range, and a value outside it makes ProgressBar throw. A blank
        /// status text is replaced by a default resource string.
        /// </summary>
        void prBarGen(int a, string b, int min, int max, string s)
        {
            ProgressBarStyle pbStyle = EllaVanLib.SharedMemory.SharedMemoryClass.GetPbStyle(s);
            if (prbGenerationProgress.Style != pbStyle) prbGenerationProgress.Style = pbStyle;
            prbGenerationProgress.Minimum = min;
            prbGenerationProgress.Maximum = max;
            prbGenerationProgress.Value = a;
            if (string.IsNullOrEmpty(b.Trim()))
                b = StringResources.ResourceString07();
            lbComputerNameLabel.Text = b;
        }
        #endregion prBarGen
        #endregion Dynamic Data Generation

        /// <summary>
        /// Stores the provider reference and both sessions, then fills the display. The report
        /// runner is created only when both sessions exist and neither is Aborted or Unfinished;
        /// otherwise the action controls are hidden. Any exception is shown in an error box instead
        /// of being raised to the host.
        /// </summary>
        public void Initialize(EllaVan.ChangeReporterConfigurator.ProviderReference providerReference, IChangeReporterSession session, IChangeReporterSession prevSession)
        {

            _providerReference = providerReference;

            this._session = session;
            this._prevSession = prevSession;


            try
            {
                show_GUI();

                if (
                    (session == null) || (prevSession == null)
                    || (session.Status == SessionStatus.Aborted)
                    || (session.Status == SessionStatus.Unfinished)
                    || (prevSession.Status == SessionStatus.Aborted)
                    || (prevSession.Status == SessionStatus.Unfinished)
                    )
                {
                    hide_GUI();
                }
                else
                {
                    CreateSessionReportRunner();

                    Set_General_Session_Data();
                }
            }
            catch (System.Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, ex, this);
            }
        }
        public IChangeReporterSession Session { get { return _session; } }

        public IChangeReporterSession PreviousSession { get { return _prevSession; } }

        public EllaVan.ChangeReporterConfigurator.ProviderReference ProviderReference { get { return _providerReference; } }

        /// <summary>
        /// Aborts both threads before stopping the runner, so the report thread's abort handler
        /// swallows the abort and raises no completion. It then kills the FS session process, stops
        /// the runner, and raises the unsuccessful completion itself.
        /// </summary>
        private void btnStopReport_Click(object sender, System.EventArgs e)
        {
            try
            {
                listenerThread.Abort(); reportThread.Abort();

                Shared_Methods.Kill_Session_Process(sessioninterfaces.eSessionProvider.FS);

                _sessionRunner.Stop();

                listenerThread = null;
                reportThread = null;

                ActionsWhenGeneratingFinished(this, new ReportResultEventArgs(false));
            }
            catch (System.Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
            }
        }

        /// <summary>
        /// Looks up the provider by display name in the configurator's MetaProviders. It converts
        /// that provider's ProviderOrder into the enum.
        /// </summary>
        public sessioninterfaces.eSessionProvider GetProviderTypeEnum(string prov_display_name)
        {
            int provider_order = ((EllaVan.ChangeReporterConfigurator.ChangeReporterConfigurator)ProviderReference.ChangeReporterConfigurator).MetaProviders[prov_display_name].ProviderOrder;

            return Shared_Methods.GetProviderEnumByOrder(provider_order);

        }

        #region SaveAs
        /// <summary>
        /// Builds report type text, delimiter, server name, delimiter, previous and current session
        /// timestamps joined by "-", and the format suffix. It then removes path and wildcard
        /// characters and replaces the query separator with "-". For example, a server named
        /// "HOST\A" contributes "HOSTA".
        /// </summary>
        private string Get_Standard_SaveAs_File_Name()
        {
            sessioninterfaces.eSessionProvider prov = GetProviderTypeEnum(_providerReference.ProviderName);

            string report_type_cs = string.Empty;

            if (ReportFormat == FSCRLib.EmailReportDisposition.HTM)
                report_type_cs = MessageResources.ResourceString05();
            else if (ReportFormat == FSCRLib.EmailReportDisposition.CSV)
                report_type_cs = MessageResources.ResourceString01();

            string Report_Prov = _providerReference.ProviderDisplayName;

            string Session_Date_Time = AD_Utils.ConstructFileName(this._prevSession.DateTimeGenerated) + "-" + AD_Utils.ConstructFileName(this._session.DateTimeGenerated);

            string Data_Collection_Server = string.Empty;

            // Indexes ComputerList with the comDC selection, relying on the shared order set in
            // Set_Session_Results_Data.
            Data_Collection_Server = (this._computers).ComputerList[comDC.SelectedIndex].Name;

            string filename = comReportType.SelectedItem + ResourcesEx.delimiter + Data_Collection_Server + ResourcesEx.delimiter + Session_Date_Time + report_type_cs;

            filename = filename.Replace("\\", string.Empty);
            filename = filename.Replace(":", string.Empty);
            filename = filename.Replace(GlobalVariables.AD_QUERY_SEP.ToString(), "-");
            filename = filename.Replace(GlobalVariables.FileNameDisallowed_char_Replacement_path_delim.ToString(), string.Empty);

            filename = filename.Replace("*", string.Empty);
            filename = filename.Replace("?", string.Empty);
            filename = filename.Replace("/", string.Empty);
            filename = filename.Replace("<", string.Empty);
            filename = filename.Replace(">", string.Empty);

            return filename;
        }
        /// <summary>
        /// Report folder, then provider name, then the standard file name. Generation and opening
        /// both call this, so changing the server, report type or format between them changes the
        /// path.
        /// </summary>
        string GetFilePath()
        {
            string savePath = FSCRLib.Funcs.Combine(sessioninterfaces.ConfigurationSettings.EllaVanChangeReporterReportFolderPath, _providerReference.ProviderName);
            savePath = FSCRLib.Funcs.Combine(savePath, Get_Standard_SaveAs_File_Name());
            return savePath;
        }
        /// <summary>
        /// Opens the same format menu as the run button, just below the link.
        /// </summary>
        private void llbSaveAs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            saveAsDrop.Show(this, new Point(llbSaveAs.Left, llbSaveAs.Bottom));
        }
        #endregion SaveAs

        #region Menu
        /// <summary>
        /// Formats in saveAsDrop always generate a new report; the _NR handlers below open an
        /// existing file first.
        /// </summary>
        private void mnuHTML_Click(object sender, EventArgs e)
        {
            _formatReport = FSCRLib.EmailReportDisposition.HTM;

            Generate_New_XOD_Report();
        }
        private void mnuCSV_Click(object sender, EventArgs e)
        {
            _formatReport = FSCRLib.EmailReportDisposition.CSV;

            Generate_New_XOD_Report();
        }
        /// <summary>
        /// Opens the file for this format if it exists, otherwise generates it.
        /// </summary>
        private void mnuHTML_NR_Click(object sender, EventArgs e)
        {
            _formatReport = FSCRLib.EmailReportDisposition.HTM;
            Show_XOD_Report();
        }
        private void mnuCSV_NR_Click(object sender, EventArgs e)
        {
            _formatReport = FSCRLib.EmailReportDisposition.CSV;
            Show_XOD_Report();
        }
        #endregion Menu

        private void comReportType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// Clears old thread references, sets up the runner for the chosen server, and starts the
        /// report and listener threads. If the runner cannot be prepared, nothing starts. If
        /// creating or starting the threads throws, the buttons are restored and the label is
        /// hidden.
        /// </summary>
        private void Generate_New_XOD_Report()
        {
            listenerThread = null;
            reportThread = null;

            lbComputerNameLabel.Show();

            if (!PrepareSessionReportRunner())
            {
                lbComputerNameLabel.Hide();
                return;
            }

            prbGenerationProgress.Value = prbGenerationProgress.Minimum;

            try
            {
                listenerThread = new Thread(new ThreadStart(RunPBListener));
                reportThread = new Thread(new ThreadStart(ReportingVoidForThread));

                // Static flag shared with the listener. Second sets it back to false when the run
                // ends.
                EllaVanLib.SharedMemory.ReportGenerator.Check_Progress_and_Status = true;

                lbComputerNameLabel.Text = StringResources.ResourceString01();

                btnRunReport.Enabled = false;
                llbSaveAs.Enabled = false;
                btnStopReport.Enabled = !btnRunReport.Enabled;

                // The report thread starts before the listener that watches its progress.
                reportThread.Start();
                listenerThread.Start();

            }
            catch
            {
                btnRunReport.Enabled = true;
                llbSaveAs.Enabled = true;
                btnStopReport.Enabled = !btnRunReport.Enabled;

                lbComputerNameLabel.Hide();
            }

        }

        /// <summary>
        /// Opens the report file if it exists. Otherwise it starts a generation, whose successful
        /// completion calls this method again through Second and then finds the file.
        /// </summary>
        void Show_XOD_Report()
        {
            if (!File.Exists(GetFilePath()))
            {
                try
                {
                    Generate_New_XOD_Report();
                }
                catch { }

                Depot_File = true;
                return;
            }

            Depot_File = false;

            try
            {
                // Opens the file at the same path that generation wrote to.
                Reporting.ReportViewApplicationRun(GetFilePath());
            }
            catch (Exception ex)
            {
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotRunCommandMessage, ex, this);
            }

        }
        /// <summary>
        /// Shows the format menu. The actual work starts from the menu item handlers.
        /// </summary>
        private void btnRunReport_Click(object sender, EventArgs e)
        {
            saveAsDrop.Show(this, new Point(btnRunReport.Left, btnRunReport.Bottom));
        }
        private void User_Control_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows the selected server's error text, or a default resource string when it is empty
        /// after trimming. The row index is used directly on ComputerList. Any exception leaves the
        /// text box unchanged.
        /// </summary>
        private void lvComputersList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (
                        (this._computers == null) ||
                        (lvComputersList.SelectedIndices.Count == 0)
                    )

                    return;

                int index = lvComputersList.SelectedIndices[0];

                if (string.IsNullOrEmpty(this._computers.ComputerList[index].ErrorText.Trim().Trim(new char[] { '\r', '\n' })))
                    rtbMainErrorText.Text = StringResources.ResourceString06();
                else rtbMainErrorText.Text = this._computers.ComputerList[index].ErrorText.Trim().Trim(new char[] { '\r', '\n' });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Passes the clicked link text to Process.Start, which opens it with the shell.
        /// </summary>
        void rtbComputerErrorText_LinkClicked(Object sender, LinkClickedEventArgs e)
        {
            Process.Start(e.LinkText);
        }
    }
}

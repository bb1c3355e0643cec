/*
 * Displays the result of one change reporter session with a caption, an overall status text and
 * icon, and a details list with one row per log of each computer. Initialize stores the provider
 * reference, session and previous session, fills the labels and builds the rows. Each row holds a
 * log name, a status text and a hidden error text. Selecting a row copies that error text into the
 * read-only rich text box, and clicking a link there starts it as a process. Clicking a column
 * header re-sorts rows through the shared sorter.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ELMLib;
using sessioninterfaces;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.ELMChangeReporterProvider
{
    #region SessionUserControl
    public class SessionUserControl : UserControl, ISessionControl
    {
        #region Fields

        private IContainer components;
        private TextBox textBoxSummaryReportPath;
        private ListView listViewComputers;
        private ColumnHeader columnHeaderNameCol;
        private ColumnHeader columnHeaderStatusCol;
        private ColumnHeader columnHeaderLog;
        #region Designer fields
        private PictureBox pictureBoxStatus;
        private Label labelScanComputersDone;
        private Label labelSummaryDoneField;
        private Label labelSummaryReportReport;
        private Label labelScanTimeField;
        private Label labelStatusField;
        private Label labelStatusFieldValue;
        private Label labelStatusCaption;
        private Label labelSummaryReportPath;
        private PictureBox pictureBoxIcon;
        private ToolTip toolTipSummaryReportPath;
        /// <summary>
        /// Keeps the sort column and order between header clicks; the click handler changes this
        /// one instance and then calls Sort.
        /// </summary>
        private readonly SessionListViewItemSorter m_sorter = new SessionListViewItemSorter();
        private Label labelErrorCaption;
        private RichTextBox sessionResultBox;
        private IChangeReporterSession m_previoussession;
        private ProviderReference m_reference;
        private Session m_session;
        #endregion

        #endregion

        #region Constructors

        public SessionUserControl()
        {
            InitializeComponent();

            this.Dock = DockStyle.Fill;
            // The list view must use this same sorter instance, or header clicks would change
            // settings it never reads.
            listViewComputers.ListViewItemSorter = m_sorter;
        }
        #endregion

        #region Overriden Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region ISessionControl Members

        /// <summary>
        /// The session is cast to Session, so another IChangeReporterSession implementation throws
        /// InvalidCastException there, before any control changes.
        /// </summary>
        public void Initialize(ProviderReference providerReference, IChangeReporterSession session, IChangeReporterSession prevSession)
        {
            m_reference = providerReference;
            m_session = (Session)session;
            m_previoussession = prevSession;

            // Session here is the property backed by m_session, so the fields must be assigned
            // above first.
            labelStatusCaption.Text = string.Format(
                ResourcesEx.SessionLabel,
                Session.Name);
            labelSummaryReportReport.Text = ((Session)session).ManagedObjectName;

            // The designer loads a resource image into pictureBoxStatus, so this branch runs
            // unless that image is missing; it then swaps in the image for the session's status.
            if (pictureBoxStatus.Image != null)
            {
                // Warning and error texts get ". " appended, so a Warnings session shows
                // WarningStatus followed by ". ", while the success text is shown as is.
                labelStatusField.Text = StatusText == ResourcesEx.WarningStatus || StatusText == ResourcesEx.ErrorStatus ? StatusText + ". " : StatusText;
                pictureBoxStatus.Image = Image;
            }

            try
            {
                ImageList imgList = new ImageList();

                imgList.TransparentColor = SystemColors.Window;
                imgList.ColorDepth = ColorDepth.Depth32Bit;
                imgList.ImageSize = new Size(16, 16);

                // Images are keyed by SessionStatus names so each row can find its icon from
                // log.Status; Fatal reuses the error image.
                imgList.Images.Add(SessionStatus.Success.ToString(), ResourcesEx.Success);
                imgList.Images.Add(SessionStatus.Warnings.ToString(), ResourcesEx.Warning);
                imgList.Images.Add(SessionStatus.Errors.ToString(), ResourcesEx.Error);
                imgList.Images.Add(SessionStatus.Fatal.ToString(), ResourcesEx.Error);

                listViewComputers.SmallImageList = imgList;

                // One row is added per log, so a computer with three logs appears three times
                // under its name, and one with no logs not at all.
                foreach (Computer computer in m_session.Computers)
                {
                    foreach (LogStatusString log in computer.LogsList)
                    {
                        ListViewItem item = new ListViewItem();
                        item.Name = computer.Name;
                        item.Text = computer.Name;
                        // IndexOfKey returns -1 for a status with no key, leaving the row without
                        // an icon.
                        item.ImageIndex = listViewComputers.SmallImageList.Images.IndexOfKey(
                            log.Status.ToString()
                            );

                        ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem();
                        subItem.Text = log.Name;
                        item.SubItems.Add(subItem);

                        ListViewItem.ListViewSubItem subItemStatus = new ListViewItem.ListViewSubItem();
                        subItemStatus.Text = GetStatusString(log.Status);
                        item.SubItems.Add(subItemStatus);

                        // This fourth sub-item has no column header, so the list does not show it;
                        // the selection handler reads it as SubItems[3].
                        ListViewItem.ListViewSubItem subItemError = new ListViewItem.ListViewSubItem();
                        subItemError.Text = log.ErrorText;
                        item.SubItems.Add(subItemError);

                        listViewComputers.Items.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                // Rows added before a failure stay in the list, and the error box is owned by this
                // control.
                ErrorHandlerHelper.ErrorBox(ResourcesEx.CannotOpenDialogMessage, e, this);
            }
        }

        public IChangeReporterSession PreviousSession
        {
            get { return m_previoussession; }
        }

        public IChangeReporterSession Session
        {
            get { return m_session; }
        }

        public ProviderReference ProviderReference
        {
            get { return m_reference; }
        }
        #endregion

        #region Local Methods

        #region Designer methods
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SessionUserControl));
            this.textBoxSummaryReportPath = new System.Windows.Forms.TextBox();
            this.listViewComputers = new System.Windows.Forms.ListView();
            this.columnHeaderNameCol = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLog = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStatusCol = new System.Windows.Forms.ColumnHeader();
            this.pictureBoxStatus = new System.Windows.Forms.PictureBox();
            this.labelScanComputersDone = new System.Windows.Forms.Label();
            this.labelSummaryDoneField = new System.Windows.Forms.Label();
            this.labelSummaryReportReport = new System.Windows.Forms.Label();
            this.labelScanTimeField = new System.Windows.Forms.Label();
            this.labelStatusField = new System.Windows.Forms.Label();
            this.labelStatusFieldValue = new System.Windows.Forms.Label();
            this.labelStatusCaption = new System.Windows.Forms.Label();
            this.labelSummaryReportPath = new System.Windows.Forms.Label();
            this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
            this.toolTipSummaryReportPath = new System.Windows.Forms.ToolTip(this.components);
            this.labelErrorCaption = new System.Windows.Forms.Label();
            this.sessionResultBox = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxSummaryReportPath
            // 
            this.textBoxSummaryReportPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSummaryReportPath.Location = new System.Drawing.Point(694, -53);
            this.textBoxSummaryReportPath.Multiline = true;
            this.textBoxSummaryReportPath.Name = "textBoxSummaryReportPath";
            this.textBoxSummaryReportPath.ReadOnly = true;
            this.textBoxSummaryReportPath.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSummaryReportPath.Size = new System.Drawing.Size(2988, 18);
            this.textBoxSummaryReportPath.TabIndex = 152;
            this.textBoxSummaryReportPath.Visible = false;
            // 
            // listViewComputers
            // 
            this.listViewComputers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.listViewComputers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNameCol,
            this.columnHeaderLog,
            this.columnHeaderStatusCol});
            this.listViewComputers.FullRowSelect = true;
            this.listViewComputers.GridLines = true;
            this.listViewComputers.HideSelection = false;
            this.listViewComputers.Location = new System.Drawing.Point(71, 96);
            this.listViewComputers.MultiSelect = false;
            this.listViewComputers.Name = "listViewComputers";
            this.listViewComputers.Size = new System.Drawing.Size(668, 337);
            this.listViewComputers.TabIndex = 1;
            this.listViewComputers.UseCompatibleStateImageBehavior = false;
            this.listViewComputers.View = System.Windows.Forms.View.Details;
            this.listViewComputers.SelectedIndexChanged += new System.EventHandler(this.listViewComputers_SelectedIndexChanged_1);
            this.listViewComputers.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler((object sender, ColumnClickEventArgs e) =>
            {
                if (e.Column == this.m_sorter.SortColumn)
                {
                    // Reverse the current sort direction for this column.
                    if (this.m_sorter.Order == SortOrder.Ascending)
                    {
                        this.m_sorter.Order = SortOrder.Descending;
                    }
                    else
                    {
                        this.m_sorter.Order = SortOrder.Ascending;
                    }
                }
                else
                {
                    // Set the column number that is to be sorted; default to ascending.
                    this.m_sorter.SortColumn = e.Column;
                    this.m_sorter.Order = SortOrder.Ascending;
                }

                // Perform the sort with these new sort options.
                this.listViewComputers.Sort();
            });
            // 
            // columnHeaderNameCol
            // 
            this.columnHeaderNameCol.Text = "Name";
            this.columnHeaderNameCol.Width = 196;
            // 
            // columnHeaderStatusCol
            // 
            this.columnHeaderStatusCol.Text = "Status";
            this.columnHeaderStatusCol.Width = 81;
            // 
            // columnHeaderLog
            // 
            this.columnHeaderLog.Text = "Log";
            this.columnHeaderLog.Width = 369;
            // 
            // pictureBoxStatus
            // 
            this.pictureBoxStatus.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxStatus.Image")));
            this.pictureBoxStatus.Location = new System.Drawing.Point(186, 48);
            this.pictureBoxStatus.Name = "pictureBoxStatus";
            this.pictureBoxStatus.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxStatus.TabIndex = 164;
            this.pictureBoxStatus.TabStop = false;
            // 
            // labelScanComputersDone
            // 
            this.labelScanComputersDone.AutoSize = true;
            this.labelScanComputersDone.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labelScanComputersDone.Location = new System.Drawing.Point(183, 72);
            this.labelScanComputersDone.Name = "labelScanComputersDone";
            this.labelScanComputersDone.Size = new System.Drawing.Size(109, 15);
            this.labelScanComputersDone.TabIndex = 163;
            this.labelScanComputersDone.Text = "labelScanComputersDone";
            // 
            // labelSummaryDoneField
            // 
            this.labelSummaryDoneField.AutoSize = true;
            this.labelSummaryDoneField.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelSummaryDoneField.ForeColor = System.Drawing.Color.Black;
            this.labelSummaryDoneField.Location = new System.Drawing.Point(68, 72);
            this.labelSummaryDoneField.Name = "labelSummaryDoneField";
            this.labelSummaryDoneField.Size = new System.Drawing.Size(74, 15);
            this.labelSummaryDoneField.TabIndex = 162;
            this.labelSummaryDoneField.Text = "Process results";
            // 
            // labelSummaryReportReport
            // 
            this.labelSummaryReportReport.AutoSize = true;
            this.labelSummaryReportReport.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labelSummaryReportReport.Location = new System.Drawing.Point(183, 96);
            this.labelSummaryReportReport.Name = "labelSummaryReportReport";
            this.labelSummaryReportReport.Size = new System.Drawing.Size(48, 15);
            this.labelSummaryReportReport.TabIndex = 161;
            this.labelSummaryReportReport.Text = "Location";
            this.labelSummaryReportReport.Visible = false;
            // 
            // labelScanTimeField
            // 
            this.labelScanTimeField.AutoSize = true;
            this.labelScanTimeField.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelScanTimeField.ForeColor = System.Drawing.Color.Black;
            this.labelScanTimeField.Location = new System.Drawing.Point(68, 96);
            this.labelScanTimeField.Name = "labelScanTimeField";
            this.labelScanTimeField.Size = new System.Drawing.Size(101, 15);
            this.labelScanTimeField.TabIndex = 160;
            this.labelScanTimeField.Text = "Summary Report";
            this.labelScanTimeField.Visible = false;
            // 
            // labelStatusField
            // 
            this.labelStatusField.AutoSize = true;
            this.labelStatusField.Font = new System.Drawing.Font("Tahoma", 9F);
            this.labelStatusField.Location = new System.Drawing.Point(208, 48);
            this.labelStatusField.Name = "labelStatusField";
            this.labelStatusField.Size = new System.Drawing.Size(38, 15);
            this.labelStatusField.TabIndex = 158;
            this.labelStatusField.Text = "Status";
            // 
            // labelStatusFieldValue
            // 
            this.labelStatusFieldValue.AutoSize = true;
            this.labelStatusFieldValue.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelStatusFieldValue.ForeColor = System.Drawing.Color.Black;
            this.labelStatusFieldValue.Location = new System.Drawing.Point(68, 48);
            this.labelStatusFieldValue.Name = "labelStatusFieldValue";
            this.labelStatusFieldValue.Size = new System.Drawing.Size(89, 15);
            this.labelStatusFieldValue.TabIndex = 157;
            this.labelStatusFieldValue.Text = "labelStatusFieldValue";
            // 
            // labelStatusCaption
            // 
            this.labelStatusCaption.AutoSize = true;
            this.labelStatusCaption.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelStatusCaption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.labelStatusCaption.Location = new System.Drawing.Point(67, 13);
            this.labelStatusCaption.Name = "labelStatusCaption";
            this.labelStatusCaption.Size = new System.Drawing.Size(196, 21);
            this.labelStatusCaption.TabIndex = 156;
            this.labelStatusCaption.Text = "labelStatusCaption";
            // 
            // labelSummaryReportPath
            // 
            this.labelSummaryReportPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSummaryReportPath.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelSummaryReportPath.Location = new System.Drawing.Point(258, 23);
            this.labelSummaryReportPath.Name = "labelSummaryReportPath";
            this.labelSummaryReportPath.Size = new System.Drawing.Size(472, 2);
            this.labelSummaryReportPath.TabIndex = 155;
            this.labelSummaryReportPath.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxIcon.Image")));
            this.pictureBoxIcon.Location = new System.Drawing.Point(13, -1);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Size = new System.Drawing.Size(48, 48);
            this.pictureBoxIcon.TabIndex = 154;
            this.pictureBoxIcon.TabStop = false;
            // 
            // labelErrorCaption
            // 
            this.labelErrorCaption.AutoSize = true;
            this.labelErrorCaption.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelErrorCaption.Location = new System.Drawing.Point(68, 439);
            this.labelErrorCaption.Name = "labelErrorCaption";
            this.labelErrorCaption.Size = new System.Drawing.Size(48, 15);
            this.labelErrorCaption.TabIndex = 166;
            this.labelErrorCaption.Text = "labelStatus";
            // 
            // sessionResultBox
            // 
            this.sessionResultBox.BackColor = System.Drawing.Color.White;
            this.sessionResultBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.sessionResultBox.Location = new System.Drawing.Point(71, 460);
            this.sessionResultBox.Name = "sessionResultBox";
            this.sessionResultBox.ReadOnly = true;
            this.sessionResultBox.Size = new System.Drawing.Size(668, 79);
            this.sessionResultBox.TabIndex = 167;
            this.sessionResultBox.Text = "";
            this.sessionResultBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.sessionResultBox_LinkClicked);
            // 
            // SessionUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.sessionResultBox);
            this.Controls.Add(this.labelErrorCaption);
            this.Controls.Add(this.listViewComputers);
            this.Controls.Add(this.pictureBoxStatus);
            this.Controls.Add(this.labelScanComputersDone);
            this.Controls.Add(this.labelSummaryDoneField);
            this.Controls.Add(this.labelSummaryReportReport);
            this.Controls.Add(this.labelScanTimeField);
            this.Controls.Add(this.labelStatusField);
            this.Controls.Add(this.labelStatusFieldValue);
            this.Controls.Add(this.labelStatusCaption);
            this.Controls.Add(this.labelSummaryReportPath);
            this.Controls.Add(this.pictureBoxIcon);
            this.Controls.Add(this.textBoxSummaryReportPath);
            this.Name = "SessionUserControl";
            this.Size = new System.Drawing.Size(768, 584);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Any status outside the listed cases yields an empty string.
        /// </summary>
        private string StatusText
        {
            get
            {
                string status = string.Empty;

                switch (Session.Status)
                {
                    case SessionStatus.Success:
                        status = ResourcesEx.SuccessStatus;
                        break;
                    case SessionStatus.Warnings:
                        status = ResourcesEx.WarningStatus;
                        break;
                    case SessionStatus.Errors:
                    case SessionStatus.Fatal:
                        status = ResourcesEx.ErrorStatus;
                        break;
                }
                return status;
            }
        }

        /// <summary>
        /// Returns null for a status outside the listed cases, which Initialize then assigns as the
        /// status image.
        /// </summary>
        private Image Image
        {
            get
            {
                Image image = null;

                switch (Session.Status)
                {
                    case SessionStatus.Success:
                        image = ResourcesEx.Success;
                        break;
                    case SessionStatus.Warnings:
                        image = ResourcesEx.Warning;
                        break;
                    case SessionStatus.Errors:
                    case SessionStatus.Fatal:
                        image = ResourcesEx.Error;
                        break;
                }

                return image;
            }
        }

        private string GetStatusString(SessionStatus sessionStatus)
        {
            string status = string.Empty;
            switch (sessionStatus) 
            {
                case SessionStatus.Success:
                    status = ResourcesEx.SuccessStatus;
                    break;
                case SessionStatus.Warnings:
                    status = ResourcesEx.WarningStatus;
                    break;
                case SessionStatus.Errors:
                case SessionStatus.Fatal:
                    status = ResourcesEx.ErrorStatus;
                    break;
            }
            return status;
        }
        #endregion

        private void listViewComputers_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            if (listViewComputers.SelectedItems.Count > 0)
            {
                // MultiSelect is off, so at most one item is selected; deselecting leaves the
                // previous text in place.
                sessionResultBox.Text = listViewComputers.SelectedItems[0].SubItems[3].Text;
            }
        }

        private void sessionResultBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // The clicked link text is passed unchanged to Process.Start.
            System.Diagnostics.Process.Start(e.LinkText);
        }
    }
    #endregion
}

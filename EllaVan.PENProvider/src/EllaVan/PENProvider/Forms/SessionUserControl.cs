/*
 * Shows a read-only summary of one change-reporter session: header, description, a time value,
 * error text and a status icon with its label. Initialize stores the provider reference and the
 * current and previous sessions, then fills the controls at once through RefreshData and
 * RefreshSessionInfo, so it must follow construction and be called again for each new session.
 * Links clicked in the error text box are handed to Process.Start.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using EllaVan.ChangeReporterConfigurator;
using sessioninterfaces;
using Shared_Methods = sessioninterfaces.Shared_Methods;

namespace EllaVan.PENProvider.Forms
{
	public sealed class SessionUserControl : UserControl, ISessionControl
	{
		#region Initialize

		/// <summary>
		/// Placeholder shown in the error box when the session has no error text.
		/// </summary>
		private const string GenericText = "#GENERIC_TEXT";

		private IContainer components;
		private Label _lblHeader;
		private Label lblHeader2;
		private PictureBox _picHeader;
		private PictureBox _picResult;
		private Label _lblDescription;
		private Label _lblTarget;
		private Label _lblTime;
		private Label _lblResultHeader;
		private Label _lblTimeHeader;
		private Label _lblInstructs;
		private Label _lblResult;
		/// <summary>
		/// Read-only rich text box for the session's error text; its LinkClicked handler opens
		/// clicked links.
		/// </summary>
		private RichTextBox _lblErrorInfo;

		protected override void Dispose(bool disposing)
		{
			// make sure we clean up managed resources
			if (disposing && (components != null))
				components.Dispose();
            
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SessionUserControl));
            _lblHeader = new Label();
            lblHeader2 = new Label();
            _picHeader = new PictureBox();
            _picResult = new PictureBox();
            _lblDescription = new Label();
            _lblTarget = new Label();
            _lblTime = new Label();
            _lblResultHeader = new Label();
            _lblTimeHeader = new Label();
            _lblInstructs = new Label();
            _lblResult = new Label();
            _lblErrorInfo = new RichTextBox();
            ((ISupportInitialize)(_picHeader)).BeginInit();
            ((ISupportInitialize)(_picResult)).BeginInit();
            SuspendLayout();
            // 
            // _lblHeader
            // 
            _lblHeader.AutoSize = true;
            _lblHeader.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(204)));
            _lblHeader.ForeColor = Color.FromArgb(((Int32)(((Byte)(0)))), ((Int32)(((Byte)(51)))), ((Int32)(((Byte)(153)))));
            _lblHeader.Location = new Point(57, 28);
            _lblHeader.Name = "_lblHeader";
            _lblHeader.Size = new Size(196, 21);
            _lblHeader.TabIndex = 133;
            _lblHeader.Text = "#REPORT_LAST_SESSION";
            // 
            // lblHeader2
            // 
            lblHeader2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            lblHeader2.BorderStyle = BorderStyle.Fixed3D;
            lblHeader2.Location = new Point(145, 39);
            lblHeader2.Name = "_lblHeader2";
            lblHeader2.Size = new Size(744, 10);
            lblHeader2.TabIndex = 132;
            lblHeader2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _picHeader
            // 
            _picHeader.Image = ((Image)(resources.GetObject("_picHeader.Image")));
            _picHeader.Location = new Point(3, 14);
            _picHeader.Name = "_picHeader";
            _picHeader.Size = new Size(48, 48);
            _picHeader.TabIndex = 131;
            _picHeader.TabStop = false;
            // 
            // _picResult
            // 
            _picResult.Image = ((Image)(resources.GetObject("pictureResult.Image")));
            _picResult.Location = new Point(180, 66);
            _picResult.Name = "_picResult";
            _picResult.Size = new Size(16, 16);
            _picResult.TabIndex = 150;
            _picResult.TabStop = false;
            // 
            // _lblDescription
            // 
            _lblDescription.AutoSize = true;
            _lblDescription.Font = new Font("Arial", 9F);
            _lblDescription.Location = new Point(177, 90);
            _lblDescription.Name = "_lblDescription";
            _lblDescription.Size = new Size(66, 15);
            _lblDescription.TabIndex = 149;
            _lblDescription.Text = "#REPORT_NAME";
            // 
            // _lblTarget
            // 
            _lblTarget.AutoSize = true;
            _lblTarget.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
            _lblTarget.ForeColor = Color.Black;
            _lblTarget.Location = new Point(66, 90);
            _lblTarget.Name = "_lblTarget";
            _lblTarget.Size = new Size(74, 15);
            _lblTarget.TabIndex = 148;
            _lblTarget.Text = "#REPORT_TAR";
            // 
            // _lblTime
            // 
            _lblTime.AutoSize = true;
            _lblTime.Font = new Font("Arial", 9F);
            _lblTime.Location = new Point(177, 114);
            _lblTime.Name = "_lblTime";
            _lblTime.Size = new Size(48, 15);
            _lblTime.TabIndex = 147;
            _lblTime.Text = "#REPORT_TIME_JUST";
            // 
            // _lblResultHeader
            // 
            _lblResultHeader.AutoSize = true;
            _lblResultHeader.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
            _lblResultHeader.ForeColor = Color.Black;
            _lblResultHeader.Location = new Point(66, 114);
            _lblResultHeader.Name = "_lblResultHeader";
            _lblResultHeader.Size = new Size(101, 15);
            _lblResultHeader.TabIndex = 146;
            _lblResultHeader.Text = "#REPORT_TIME";
            // 
            // _lblTimeHeader
            // 
            _lblTimeHeader.AutoSize = true;
            _lblTimeHeader.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
            _lblTimeHeader.ForeColor = Color.Black;
            _lblTimeHeader.Location = new Point(66, 138);
            _lblTimeHeader.Name = "_lblTimeHeader";
            _lblTimeHeader.Size = new Size(67, 15);
            _lblTimeHeader.TabIndex = 136;
            _lblTimeHeader.Text = "#RESULT_TIME";
            // 
            // _lblInstructs
            // 
            _lblInstructs.AutoSize = true;
            _lblInstructs.Font = new Font("Arial", 9F);
            _lblInstructs.Location = new Point(202, 66);
            _lblInstructs.Name = "_lblInstructs";
            _lblInstructs.Size = new Size(38, 15);
            _lblInstructs.TabIndex = 135;
            _lblInstructs.Text = "#REPORT_IF_ERR";
            // 
            // _lblResult
            // 
            _lblResult.AutoSize = true;
            _lblResult.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
            _lblResult.ForeColor = Color.Black;
            _lblResult.Location = new Point(66, 66);
            _lblResult.Name = "_lblResult";
            _lblResult.Size = new Size(89, 15);
            _lblResult.TabIndex = 134;
            _lblResult.Text = "#LBLRESULT_TEXT";
            // 
            // RebToolTip
            // 
            _lblErrorInfo.Location = new Point(180, 138);
            _lblErrorInfo.Name = "RebToolTip";
            _lblErrorInfo.ReadOnly = true;
            _lblErrorInfo.ScrollBars = RichTextBoxScrollBars.Vertical;
            _lblErrorInfo.Size = new Size(548, 70);
            _lblErrorInfo.TabIndex = 153;
            _lblErrorInfo.Text = String.Empty;
            _lblErrorInfo.LinkClicked += RebToolTip_LinkClicked;
            // 
            // LastSessionView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoScroll = true;
            BackColor = Color.White;
            Controls.Add(_lblErrorInfo);
            Controls.Add(_picResult);
            Controls.Add(_lblDescription);
            Controls.Add(_lblTarget);
            Controls.Add(_lblTime);
            Controls.Add(_lblResultHeader);
            Controls.Add(_lblTimeHeader);
            Controls.Add(_lblInstructs);
            Controls.Add(_lblResult);
            Controls.Add(_lblHeader);
            Controls.Add(lblHeader2);
            Controls.Add(_picHeader);
            Name = "LastSessionView";
            Size = new Size(818, 231);
            ((ISupportInitialize)(_picHeader)).EndInit();
            ((ISupportInitialize)(_picResult)).EndInit();
            ResumeLayout(false);
            PerformLayout();

		}
		#endregion

		// The designer's constructor was lost from the tree; without it the page stays empty.
		public SessionUserControl()
		{
			InitializeComponent();
		}

		#region Helper methods

        /// <summary>
        /// Maps Session.Status to a status label from ResourcesEx; a status outside the four listed
        /// cases returns an empty string.
        /// </summary>
        private string GetResultText()
        {
            string temp = string.Empty;

            switch (Session.Status)
            {
                case SessionStatus.Success:
                    temp = ResourcesEx.SuccessStatus;
                    break;
                case SessionStatus.Warning:
                    temp = ResourcesEx.WarningStatus;
                    break;
                case SessionStatus.Error:
                    temp = ResourcesEx.ErrorStatus;
                    break;
                case SessionStatus.InProgress:
                    temp = ResourcesEx.ErrorStatus;
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Picks the status icon with the same cases as GetResultText; a status outside them
        /// returns null.
        /// </summary>
        private Image GetResultImage()
        {
            Image resultImage = null;

            switch (Session.Status)
            {
                case SessionStatus.Success:
                    resultImage = ResourcesEx.Success;
                    break;
                case SessionStatus.Warning:
                    resultImage = ResourcesEx.Warning;
                    break;
                case SessionStatus.Error:
                    resultImage = ResourcesEx.Error;
                    break;
                case SessionStatus.InProgress:
                    resultImage = ResourcesEx.Error;
                    break;
            }

            return resultImage;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Stored by Initialize alongside Session; the refresh code reads only Session.
        /// </summary>
        public IChangeReporterSession PreviousSession { get; private set; }

        public IChangeReporterSession Session { get; private set; }

        public ProviderReference ProviderReference { get; private set; }

       
        #endregion

		#region Interface Methods

        /// <summary>
        /// All three arguments are stored before RefreshData, because the refresh reads Session and
        /// a null one throws NullReferenceException there.
        /// </summary>
        public void Initialize(ProviderReference lclProviderReference, IChangeReporterSession lclSession, IChangeReporterSession lclPrevSession)
        {
            ProviderReference = lclProviderReference;
            Session = lclSession;
            PreviousSession = lclPrevSession;
            RefreshData();
        }
        #endregion

        #region Methods

        private void RefreshData()
        {
            RefreshSessionInfo();
        }

        /// <summary>
        /// Copies the session's fields into the controls; the header is ResourcesEx.SessionLabel
        /// formatted with the session name.
        /// </summary>
        private void RefreshSessionInfo()
        {
            _lblHeader.Text = string.Format(ResourcesEx.SessionLabel, Session.Name);
            // ProviderInnerObject is cast straight to string; a non-string value throws
            // InvalidCastException, while null leaves the label empty.
            _lblTime.Text = (string)Session.ProviderInnerObject;
            
            // Null or empty error text shows GenericText; otherwise the text passes through
            // Shared_Methods.RemoveHTMLTags before display.
            _lblErrorInfo.Text = string.IsNullOrEmpty(Session.ErrorText)
                                                   ? GenericText
                                                   : Shared_Methods.RemoveHTMLTags(Session.ErrorText);

            _lblDescription.Text = Session.Description;

            // Status text and icon are replaced only while the result picture already holds an
            // image; once GetResultImage returns null, later refreshes leave both unchanged.
            if (_picResult.Image != null)
            {
                _lblInstructs.Text = GetResultText();
                _picResult.Image = GetResultImage();
            }
        }

        #endregion

        #region _lblInstructs Part

        /// <summary>
        /// Process.Start receives the link text as given, so the system's default handler for it
        /// opens the link.
        /// </summary>
        private static void RebToolTip_LinkClicked(object e, LinkClickedEventArgs s)
        {
            LinkClickedEventArgs linkClickedEventArgs = s;
            Process.Start(linkClickedEventArgs.LinkText);
        }
        #endregion
    }
}

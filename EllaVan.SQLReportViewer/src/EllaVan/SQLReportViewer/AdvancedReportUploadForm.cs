/*
 * A dialog that uploads reports to a Reporting Services server. On load it connects on the UI
 * thread and asks for credentials again after each 401 response. It then starts a BackgroundWorker
 * with the accepted credentials; the worker builds a ReportStructureValidator and calls
 * RestoreStructure. Validator events come back through ReportProgress, and the ProgressChanged
 * handler decodes them: -1 means a warning, a non-null state means a step, and a null state means
 * a new maximum. When the worker finishes, the button becomes Close and the caption depends on
 * whether the warning panel was shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using Microsoft.SqlServer.ReportingServices2005;
using System.Net;
using EllaVanLib.SRS;
using EllaVanLib;
namespace EllaVan.SQLReportViewer
{
    public class AdvancedReportUploadForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.ComponentModel.BackgroundWorker uploadThreadWorker;
        private System.Windows.Forms.Button btnAbort;
        private System.Windows.Forms.Label myLabel1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Panel pnlMessages;
        private System.Windows.Forms.Label myLabel3;
        private System.Windows.Forms.TextBox txtMessages;
        private System.Windows.Forms.Label myLabel2;
        /// <summary>
        /// Count of reports indexed so far; validator_ItemIndexed increments it and sends it as the
        /// bar value.
        /// </summary>
        private int progress;
        /// <summary>
        /// Created on the worker thread in InitializeValidator; it stays null until DoWork has run
        /// that far.
        /// </summary>
        private ReportStructureValidator validator;
        private ProviderReference providerReference;
        /// <summary>
        /// Created once and reused across every credential retry in AskCredentials.
        /// </summary>
        private ReportServerClient connection;
        /// <summary>
        /// Full window height including the message panel, captured by SetForExpanding.
        /// </summary>
        private int collapsedHeight;
        /// <summary>
        /// Designed height of the message panel; it is subtracted from collapsedHeight to get the
        /// window height without the panel.
        /// </summary>
        private int expandedHeight;
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.uploadThreadWorker = new System.ComponentModel.BackgroundWorker();
            this.btnAbort = new System.Windows.Forms.Button();
            this.myLabel1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnlMessages = new System.Windows.Forms.Panel();
            this.myLabel3 = new System.Windows.Forms.Label();
            this.txtMessages = new System.Windows.Forms.TextBox();
            this.myLabel2 = new System.Windows.Forms.Label();
            this.pnlMessages.SuspendLayout();
            this.SuspendLayout();
            // 
            // uploadThreadWorker
            // 
            this.uploadThreadWorker.WorkerReportsProgress = true;
            this.uploadThreadWorker.WorkerSupportsCancellation = true;
            this.uploadThreadWorker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Credentials credentials;
                uploadThreadWorker.ReportProgress(0, Resources.LangRes("STR_CONNECTING_SRS"));

                credentials = e.Argument as Credentials;

                InitializeValidator(
                    credentials.UserName,
                    credentials.Password,
                    string.IsNullOrEmpty(credentials.UserName) &&
                    string.IsNullOrEmpty(credentials.Password)
                );
                validator.RestoreStructure(providerReference.SQLReportingSettings.OverwriteDataSource);
            };

            this.uploadThreadWorker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                if (e.ProgressPercentage == -1)
                {
                    ShowMessage(e.UserState.ToString());
                }
                else if (e.UserState != null)
                {
                    ChangeProgressValue(e.ProgressPercentage);
                    ChangeCurrentStep(e.UserState.ToString());
                }
                else SetProgressMaxValue(e.ProgressPercentage);
            };

            this.uploadThreadWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                ChangeCurrentButton(ButtonType.Close);
                
                if (e.Error != null)
                {
                    ShowMessage(e.Error.Message);
                }
                UploadCompleted();
            };

            // 
            // btnClose
            // 
            this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAbort.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAbort.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.btnAbort.Location = new System.Drawing.Point(248, 221);
            this.btnAbort.Name = "btnClose";
            this.btnAbort.Size = new System.Drawing.Size(75, 23);
            this.btnAbort.TabIndex = 11;
            this.btnAbort.Text = "Close";
            this.btnAbort.UseVisualStyleBackColor = true;
            // 
            // myLabel1
            // 
            this.myLabel1.AutoSize = true;
            this.myLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.myLabel1.Location = new System.Drawing.Point(12, 11);
            this.myLabel1.Name = "myLabel1";
            this.myLabel1.Size = new System.Drawing.Size(204, 15);
            this.myLabel1.TabIndex = 8;
            this.myLabel1.Text = "Uploading reports to the SQL Server";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 31);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(308, 18);
            this.progressBar1.Step = 1;
            this.progressBar1.TabIndex = 7;
            // 
            // pnlMessages
            // 
            this.pnlMessages.Controls.Add(this.myLabel3);
            this.pnlMessages.Controls.Add(this.txtMessages);
            this.pnlMessages.Location = new System.Drawing.Point(12, 66);
            this.pnlMessages.Name = "pnlMessages";
            this.pnlMessages.Size = new System.Drawing.Size(308, 127);
            this.pnlMessages.TabIndex = 14;
            // 
            // myLabel3
            // 
            this.myLabel3.AutoSize = true;
            this.myLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.myLabel3.Location = new System.Drawing.Point(3, 3);
            this.myLabel3.Name = "myLabel3";
            this.myLabel3.Size = new System.Drawing.Size(73, 15);
            this.myLabel3.TabIndex = 15;
            this.myLabel3.Text = "Install Errors";
            // 
            // txtMessages
            // 
            this.txtMessages.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.txtMessages.Location = new System.Drawing.Point(3, 21);
            this.txtMessages.Multiline = true;
            this.txtMessages.Name = "txtMessages";
            this.txtMessages.ReadOnly = true;
            this.txtMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtMessages.Size = new System.Drawing.Size(302, 104);
            this.txtMessages.TabIndex = 14;
            // 
            // myLabel2
            // 
            this.myLabel2.AutoEllipsis = true;
            this.myLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.myLabel2.Location = new System.Drawing.Point(12, 66);
            this.myLabel2.Name = "myLabel2";
            this.myLabel2.Size = new System.Drawing.Size(311, 21);
            this.myLabel2.TabIndex = 16;
            this.myLabel2.Text = "Deploy All Records";
            // 
            // AdvancedReportUploadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 256);
            this.Controls.Add(this.pnlMessages);
            this.Controls.Add(this.btnAbort);
            this.Controls.Add(this.myLabel1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.myLabel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedReportUploadForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.AdvancedReportUploadForm_Load);
            this.pnlMessages.ResumeLayout(false);
            this.pnlMessages.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Must run while the panel is still visible at full size, because CollapseWindow reads the
        /// panel height and then zeroes it.
        /// </summary>
        private void SetForExpanding()
        {
            collapsedHeight = this.Height;
            CollapseWindow();
        }

        /// <summary>
        /// Model items are skipped. Other failures go out with the -1 sentinel, which the
        /// ProgressChanged handler routes to ShowMessage on the UI thread.
        /// </summary>
        void validator_ItemUploadError(object sender, ReportServerErrorEventArgs e)
        {
            if (e.Type != ItemTypeEnum.Model)
            {
                uploadThreadWorker.ReportProgress(-1, string.Format(Resources.LangRes("STR_UPL_WARN_CANNOT_UPLOAD_REPORTENTITY"),
                    e.Type.ToString(), e.ItemName, e.Error.Message));
            }
        }
        /// <summary>
        /// The pre-increment makes the first report send 1. A data source resends the current value
        /// with a caption, so the handler treats it as a step and not as a new maximum.
        /// </summary>
        void validator_ItemIndexed(object sender, ReportServerEventArgs e)
        {
            if (e.Type == ItemTypeEnum.Report)
                uploadThreadWorker.ReportProgress(++progress, string.Format(Resources.LangRes("STR_UPL_INSTALLING_REPORT"), e.ItemName));
            else if (e.Type == ItemTypeEnum.DataSource)
                uploadThreadWorker.ReportProgress(progress, Resources.LangRes("STR_UPL_INSTALLING_DATASOURCE"));

        }
        /// <summary>
        /// Must be set before the form loads, because AskCredentials and DoWork both read its
        /// SQLReportingSettings.
        /// </summary>
        public ProviderReference ProviderReference
        {
            get { return providerReference; }
            set { providerReference = value; }
        }
        
        /// <summary>
        /// If the credential prompt is cancelled or a non-401 error occurs, the exception lands in
        /// the catch below, which shows the message and turns the button into Close.
        /// </summary>
        private void AdvancedReportUploadForm_Load(object sender, EventArgs e)
        {
            Credentials cred = new Credentials();
            try
            {
                if (!AskCredentials(cred))
                {
                    this.Close();
                    return;
                }
                // The credentials object becomes e.Argument in DoWork, which uses it to build the
                // validator.
                uploadThreadWorker.RunWorkerAsync(cred);
                ShowUploadingCaption();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                ChangeCurrentButton(ButtonType.Close);
            }
        }
        /// <summary>
        /// Ask possibly credentials to connect to the server
        /// </summary>
        private bool AskCredentials(Credentials cred)
        {          
            // The first attempt uses empty strings with withoutCredentials true. Only an HTTP 401
            // opens the prompt, and the loop repeats until the connection succeeds.
            bool isConnected = false;
            string username = string.Empty;
            string password = string.Empty;
            bool withoutCredentials = true;
            DialogResult credDialogResult = DialogResult.OK;
            do
            {
                try
                {
                    InitializeConnection(providerReference.SQLReportingSettings.SRSReportServer, username, password, withoutCredentials);
                    cred.UserName = username;
                    cred.Password = password;
                    isConnected = true;
                }
                catch (WebException webEx)
                {
                    HttpWebResponse resp = (HttpWebResponse)webEx.Response;

                    // resp is null when no HTTP response arrived. That case, and any status other
                    // than 401, is rethrown to the caller.
                    if (resp == null || resp.StatusCode != HttpStatusCode.Unauthorized)
                        throw;

                    CredentialFormOnePass credForm = new CredentialFormOnePass(String.Format(Resources.LangRes("STR_SRS_CONN_FAILED"), providerReference.SQLReportingSettings.SRSReportServer),
                        string.Empty)
                    {
                        Text = Resources.LangRes("STR_CONN_TO_SRS_ON"),
                        BtmLabel = false,
                        WarnAboutWrongCreds = false
                    };
                    credDialogResult = credForm.ShowDialog(this);
                    // Cancelling rethrows the original 401 exception, so the loop never exits
                    // quietly on Cancel.
                    if (credDialogResult == DialogResult.Cancel)
                    {
                        throw;
                    }
                    username = credForm.ctrlUserName.Text.Trim();
                    password = credForm.ctrlPasswd.Text.Trim();
                    // Blank entries for both fields fall back to connecting without credentials.
                    // For example, "  " and "" trim to empty, so withoutCredentials becomes true.
                    withoutCredentials = string.IsNullOrEmpty(username) &&
                                        string.IsNullOrEmpty(password);
                }
            }
            while (!isConnected && credDialogResult != DialogResult.Cancel);
            return isConnected;
        }
        /// <summary>
        /// A 401 WebException raised by Connect or ValidateReportServer is what drives the retry
        /// loop in AskCredentials.
        /// </summary>
        private void InitializeConnection(string srsReportServer, string username, string password, bool withoutcredentials)
        {
            if (this.connection == null)
                this.connection = new ReportServerClient();
            connection.Connect(srsReportServer, username, password, withoutcredentials);
            connection.ValidateReportServer();
        }
        /// <summary>
        /// Runs on the worker thread. ItemsIndexed sends a bare int with a null state, which the
        /// handler applies as the progress maximum.
        /// </summary>
        private void InitializeValidator(string username, string password, bool withoutCredentials)
        {
            this.validator = new ReportStructureValidator(ProviderReference,
                                                          username, password, withoutCredentials);
            this.validator.ItemsIndexed +=
                delegate(object sender, int e) { uploadThreadWorker.ReportProgress(e); };
            this.validator.ItemUploadError += validator_ItemUploadError;
            this.validator.ItemIndexed += validator_ItemIndexed;

        }       
        /// <summary>
        /// The validator may not exist yet if the worker has not reached InitializeValidator.
        /// </summary>
        private void btnAbort_Click(object sender, EventArgs e)
        {
            if (validator != null)
                validator.Cancel = true;
            this.Close();
        }
        private string Message
        {
            get { return this.txtMessages.Text; }
        }
        private void ShowMessage(string message)
        {
            // The text is replaced rather than appended, so only the latest warning stays visible.
            this.txtMessages.Text = message;
            CollapsePanels(true);
        }
        private int ProgressValue
        {
            get { return this.progressBar1.Value; }
        }
        /// <summary>
        /// ProgressBar.Value throws if newValue is outside Minimum..Maximum, so the maximum from
        /// ItemsIndexed must arrive first.
        /// </summary>
        private void ChangeProgressValue(int newValue)
        {
            this.progressBar1.Value = newValue;
        }
        private ButtonType CloseButtonText
        {
            // The button text is always set from an enum name in ChangeCurrentButton, so
            // Enum.Parse can read it back.
            get { return (ButtonType)Enum.Parse(typeof(ButtonType), this.btnAbort.Text); }
        }
        /// <summary>
        /// Close maps to DialogResult.OK and Cancel maps to Cancel; any other value leaves
        /// DialogResult as it was.
        /// </summary>
        private void ChangeCurrentButton(ButtonType buttonText)
        {
            this.btnAbort.Text = buttonText.ToString();
            if (buttonText == ButtonType.Cancel)
                this.btnAbort.DialogResult = DialogResult.Cancel;
            else if (buttonText == ButtonType.Close)
                this.btnAbort.DialogResult = DialogResult.OK;
        }

        private string CurrentStep
        {
            get { return this.myLabel2.Text; }
        }
        private void ChangeCurrentStep(string description)
        {
            this.myLabel2.Text = description;
        }
        private void SetProgressMaxValue(int maxValue)
        {
            // Setting Maximum to 0 first pulls Value down to 0, so the bar restarts empty under
            // the new maximum.
            this.progressBar1.Maximum = 0;
            this.progressBar1.Maximum = maxValue;
        }
        /// <summary>
        /// When true, the window goes to full height and the panel shows at expandedHeight. When
        /// false, the panel is hidden with zero height and the window shrinks.
        /// </summary>
        private void CollapsePanels(bool forExpanding)
        {
            SetWindowHeight(forExpanding);

            this.pnlMessages.Height = forExpanding ? expandedHeight : 0;
            this.pnlMessages.Visible = forExpanding ? true : false;
        }
        private bool WarnListExpanded
        {
            get { return this.pnlMessages.Visible; }
        }
        /// <summary>
        /// Example: with collapsedHeight 290 and expandedHeight 127, true gives 290 and false gives
        /// 163.
        /// </summary>
        private void SetWindowHeight(bool expanded)
        {
            int newHeight = expanded ? this.collapsedHeight :
                this.collapsedHeight - this.expandedHeight;
            this.Height = newHeight;
        }
        private void CollapseWindow()
        {
            // A second call would store the zeroed panel height, so the window could no longer
            // shrink or expand correctly.
            expandedHeight = this.pnlMessages.Height;
            CollapsePanels(false);
        }
        private int CollapsedHeight
        {
            get { return collapsedHeight; }
            set { collapsedHeight = value; }
        }
        private int ExpandedHeight
        {
            get { return expandedHeight; }
            set { expandedHeight = value; }
        }
        private void ShowUploadingCaption()
        {
            this.myLabel1.Text = LocalizedResources.LocalizedString07();
        }
        /// <summary>
        /// The panel's visibility, set by ShowMessage, tells whether any warning or error appeared
        /// during the upload.
        /// </summary>
        private void UploadCompleted()
        {
            ChangeCurrentStep(string.Empty);
            ChangeProgressValue(this.progressBar1.Maximum);
            if (WarnListExpanded)
            {
                CloseProcessMessage(true);
            }
            else
            {
                CloseProcessMessage(false);
            }
        }
        private void CloseProcessMessage(bool haveWarnings)
        {
            if (haveWarnings)
                this.myLabel1.Text = LocalizedResources.LocalizedString06();
            else
                this.myLabel1.Text = LocalizedResources.LocalizedString08();
        }
    }
}

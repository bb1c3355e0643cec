/*
 * Hosts a WebBrowser inside a form view that renders the current report folder as HTML and turns
 * clicks on item links into node selection in the view. Initialize ties the control to its view
 * and to the view's Show event. Each Show loads an empty document, and the DocumentCompleted that
 * follows builds the folder page from a copy with hidden folders removed. The blankPage flag is
 * shared by these steps and decides whether a finished load should be replaced by the folder page.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.Xml.Serialization;
using EllaVan.ChangeReporterConfigurator;
using EllaVan.SQLReportViewer.Subscription;

namespace EllaVan.SQLReportViewer
{
    public class ReportFolderUserControl : sessioninterfaces.EllavanUserControl, IFormViewControl
    {
        private ReportFolderBaseView pView;
        private InstallPathSettings installPathSettings;

        /// <summary>
        /// Holds false while the next non-link DocumentCompleted still has to render the folder
        /// page, and true once the current document should be left as it is.
        /// </summary>
        private bool blankPage;
        private IContainer components;
        private WebBrowser webBrowser;

        public ReportFolderUserControl()
        {
            InitializeComponent();
            InitializeInstallPathSettings();
        }

        private void InitializeInstallPathSettings()
        {
            installPathSettings = new InstallPathSettings();
        }

        private void InitializeComponent()
        {
            this.webBrowser = new WebBrowser();
            this.panel.SuspendLayout();
            ((ISupportInitialize)(this.EllavanEMC)).BeginInit();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Size = new System.Drawing.Size(829, 740);
            // 
            // webBrowser
            // 
            this.webBrowser.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                            | AnchorStyles.Right)));
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(0, 66);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(829, 671);
            this.webBrowser.TabIndex = 5;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            // 
            // ReportFolderUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.webBrowser);
            this.Name = "ReportFolderUserControl";
            this.Size = new System.Drawing.Size(829, 740);
            this.Controls.SetChildIndex(this.panel, 0);
            this.Controls.SetChildIndex(this.webBrowser, 0);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((ISupportInitialize)(this.EllavanEMC)).EndInit();
            this.ResumeLayout(false);

        }

        public Uri Url
        {
            get => webBrowser.Url;
            // Setting blankPage here stops the completed navigation from being overwritten by the
            // folder page.
            set
            {
                webBrowser.Url = value;
                blankPage = true;
            }
        }

        #region IFormViewControl Members

        /// <summary>
        /// The cast throws InvalidCastException for any other view type; this must run before any
        /// document load, because DocumentCompleted and the private properties read pView.
        /// </summary>
        public void Initialize(FormView view)
        {
            base.LicenseClickSender  = view;
            pView = (ReportFolderBaseView)(object)view;
            pView.Show += pView_Show;
        }

        /// <summary>
        /// Clearing the flag before loading the empty text makes the DocumentCompleted for that
        /// load build the folder HTML.
        /// </summary>
        public void CreateBlankPage()
        {
            blankPage = false;
            webBrowser.DocumentText = string.Empty;
        }

        private void OnReportFolderChanged(string tempText)
        {
            webBrowser.DocumentText = tempText;
            blankPage = false;
        }

        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // check for report navigation event
            if (ReportHtmlBuilder.IsReportUri(e.Url))
            {
                string navigateReportName = ReportHtmlBuilder.GetItemName(e.Url);
                ItemKind rType = ReportHtmlBuilder.GetLinkType(e.Url);
                IReport target = null;

                // Only direct children of the view's folder are searched; if no name matches,
                // target stays null and SelectReportNode receives null.
                if (rType == ItemKind.ReportFolder)
                {
                    foreach (ReportFolder folder in pView.GetReportFolder().Folders)
                    {
                        if (folder.Name == navigateReportName)
                        {
                            target = folder;
                            break;
                        }
                    }

                }
                else
                {
                    // Every link kind other than ReportFolder is looked up among the reports.
                    foreach (Report report in pView.GetReportFolder().Reports)
                    {
                        if (report.Name == navigateReportName)
                        {
                            target = report;
                            break;
                        }
                    }
                }

                pView.SelectReportNode(target);
                return;
            }
            else
            {
                // onLoad event
                if (!blankPage)
                {
                    // Works on a copy so that removing hidden folders never changes the view's own
                    // tree.
                    var folder = ReportFolderToDisplay(pView.GetReportFolder());

                    var tempText = ReportHtmlBuilder.BuildFolderHtml(folder, installPathSettings);

                    OnReportFolderChanged(tempText);
                    // This must come after OnReportFolderChanged, which sets the flag to false;
                    // the DocumentCompleted raised by the new DocumentText then finds true and
                    // stops instead of rebuilding the page again and again.
                    blankPage = true;
                }
                return;
            }
        }

        /// <summary>
        /// Only top-level folders with the hidden name are removed; hidden-named folders deeper in
        /// the copied tree stay in place.
        /// </summary>
        private ReportFolder ReportFolderToDisplay(ReportFolder folderToDisplay)
        {
            var displayFolder = new ReportFolder();
            ReportFolder.CopyReportFolder(displayFolder, folderToDisplay);

            displayFolder.Folders.RemoveAll(ReportFolder.IsHiddenReportFolder);

            return displayFolder;
        }

        /// <summary>
        /// These properties read straight through to pView, so they need Initialize to have run.
        /// </summary>
        private ReportFolder GetSelectedFolder
        {
            get { return this.pView.GetReportFolder(); }
        }

        private ProviderReference GetProviderReference
        {
            get { return this.pView.GetProviderReference(); }
        }

        private ReportsManager ControlReportsManager
        {
            get { return this.pView.GetReportsManager(); }
        }

        /// <summary>
        /// Because every Show resets the page, the folder HTML is rebuilt each time the view is
        /// shown.
        /// </summary>
        private void pView_Show(object sender, EventArgs e)
        {
            LoadControl();
        }

        public void LoadControl()
        {
            this.CreateBlankPage();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }
    }
}

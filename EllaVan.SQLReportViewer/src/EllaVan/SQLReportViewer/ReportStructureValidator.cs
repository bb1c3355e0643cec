using System;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVan.ChangeReporterConfigurator;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using EllaVan.SubscriptionHelper;
using EllaVan.CommonHelper;

using Microsoft.SqlServer.ReportingServices2005;
using EllaVanLib.Crypto;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Represents SQL Reports structure validator.
    /// </summary>
    public class ReportStructureValidator : IDisposable
    {
        #region Private fields

        private ReportServerClient m_SRS;
        private ReportsManager m_ReportManager;
        private ProviderReference m_ProviderReference;
        private bool m_IsDisposed = false;

        /// <summary>
        /// Checked only between steps (before the data source, before the model, before each
        /// report), so setting it never interrupts an upload already in progress, and items
        /// uploaded before that point stay uploaded.
        /// </summary>
        private bool m_Cancel = false;

        #endregion

        #region Events

        /// <summary>
        /// Occurs when report or datasource has been indexed.
        /// </summary>
        public event ReportServerEventHandler ItemIndexed;
        /// <summary>
        /// Occurs when report or datasource has been uploaded.
        /// </summary>
        public event ReportServerEventHandler ItemUploaded;
        /// <summary>
        /// Occurs when report or datasource indexing error detected.
        /// </summary>
        public event ReportServerErrorEventHandler ItemUploadError;

        /// <summary>
        /// Raised once per restore with the number of reports loaded, before any per-item
        /// ItemIndexed events.
        /// </summary>
        public event IndexedItemsHandler ItemsIndexed;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLReportViewer.ReportStructureValidator"/> class with
        /// provider reference.Report structure validator will use Windows Authentication.
        /// </summary>
        /// <param name="providerReference">Provider reference.</param>
        public ReportStructureValidator(ProviderReference providerReference)
        {
            m_ProviderReference = providerReference;
            m_ReportManager = new ReportsManager(providerReference);
            m_SRS = new ReportServerClient();
            // The server address is read once here, so later changes to SRSReportServer do not
            // reach m_SRS, while the other settings are read again on each use.
            m_SRS.Connect(providerReference.SQLReportingSettings.SRSReportServer);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLReportViewer.ReportStructureValidator"/> class with
        /// provider reference, user name, password and authentication flag.
        /// </summary>
        /// <param name="providerReference">Provider reference.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <param name="windowsAuthentication">If true than Report structure validator will use Windows Authentication. Otherwise Forms Authentication</param>
        public ReportStructureValidator(ProviderReference providerReference, string userName, string password, bool windowsAuthentication)
        {
            m_ProviderReference = providerReference;
            m_ReportManager = new ReportsManager(providerReference);
            m_SRS = new ReportServerClient();
            m_SRS.Connect(providerReference.SQLReportingSettings.SRSReportServer, userName, password, windowsAuthentication);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Validates report structure. If one the report in structure or data source was modified function will return true.
        /// </summary>
        /// <returns>true if report or data source was modified, otherwise false.</returns>
        public bool ValidateStructure()
        {
            // Starts as true, so a null or empty report list counts as modified and the caller
            // will run a restore.
            bool isModified = true;
            List<Report> reportList = m_ReportManager.LoadReportList();
            if (reportList != null && reportList.Count > 0)
            {
                // The data source is checked once, through the first report's folder; the
                // remaining reports are compared only by their definitions.
                isModified = IsDataSourceModified(reportList[0]);
                if (!isModified)
                {
                    // Stops at the first modified report, so no further server round-trips are
                    // made once the result is known.
                    foreach (Report report in reportList)
                    {
                        if (IsReportModified(report))
                        {
                            isModified = true;
                            break;
                        }
                    }
                }
            }
            return isModified;
        }

        public void RestoreStructure()
        {
            // Same as RestoreStructure(true): the data source is compared and re-uploaded if it
            // differs.
            RestoreStructure(true);
        }

        /// <summary>
        /// Restores structure of reports and data sources.
        /// </summary>
        /// <param name="overwriteDS">Indicates than existing data source must be overwritten</param>
        public void RestoreStructure(bool overwriteDS)
        {
            List<Report> reportList = m_ReportManager.LoadReportList();

            // invoke indexing event
            if (this.ItemsIndexed != null)
                this.ItemsIndexed(this, reportList != null ? reportList.Count : 0);

            Trace.TraceInformation("RestoreStructure(overwriteDS='{0}')", overwriteDS);

            if (reportList != null && reportList.Count > 0)
            {

                // Raised before the cancel check, so listeners can see the data source indexed
                // even when the restore stops without uploading it.
                if (this.ItemIndexed != null)
                {
                    ReportServerEventArgs args = new ReportServerEventArgs("Timezone Configuration", SRSReporting.ReportFolder(reportList[0]), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.DataSource);
                    this.ItemIndexed(this, args);
                }

                // Upload data source
                if (m_Cancel)
                    return;

                // With overwriteDS false the data source is neither compared nor uploaded, even if
                // it is missing on the server.
                if (overwriteDS && IsDataSourceModified(reportList[0]))
                {
                    Trace.TraceInformation("Uploading data source '" + SRSReporting.DataSource(reportList[0]) + "' to report server");
                    try
                    {
                        m_SRS.UploadDataSource(this.SqlReportingSettings, reportList[0]);
                        if (this.ItemUploaded != null)
                        {
                            ReportServerEventArgs args = new ReportServerEventArgs("Timezone Configuration", SRSReporting.ReportFolder(reportList[0]), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.DataSource);
                            this.ItemUploaded(this, args);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("DS Upload Error {0}", ex.ToString());
                        if (this.ItemUploadError != null)
                        {
                            ReportServerErrorEventArgs args = new ReportServerErrorEventArgs("Timezone Configuration", SRSReporting.ReportFolder(reportList[0]), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.DataSource, ex);
                            this.ItemUploadError(this, args);
                        }
                    }
                }

                // Generate report model

                if (m_Cancel)
                    return;

                // Set before the try so the catch can log a name even when the failure happens
                // before it is assigned.
                string itemName = string.Empty;

                try
                {
                    // Falls back to "EllaVan Reports" when RootReportFolderName is null or empty.
                    itemName = !String.IsNullOrEmpty(m_ReportManager.RootReportFolderName) ? m_ReportManager.RootReportFolderName : "EllaVan Reports";

                    if (this.ItemIndexed != null)
                    {
                        ReportServerEventArgs args = new ReportServerEventArgs(itemName, SRSReporting.ReportFolder(reportList[0]), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.Model);
                        this.ItemIndexed(this, args);
                    }

                    // The model is generated only when no item of that name exists; an existing
                    // model is never compared or regenerated. For a folder "X" the model source is
                    // "Implementation/X#Model.xml" and the target is "Implementation/X".
                    if (!m_SRS.ItemExists(itemName, "Implementation/" + SRSReporting.ReportFolder(reportList[0])))
                    {
                        Trace.TraceInformation("Uploading folder " + itemName + " to EllaVanHome");
                        m_SRS.GenerateModel("Implementation/"
                            + SRSReporting.ReportFolder(reportList[0]) + "#Model.xml", itemName,
                            "Implementation/" + SRSReporting.ReportFolder(reportList[0]));
                        if (ItemUploaded != null)
                        {
                            ReportServerEventArgs args = new ReportServerEventArgs(itemName, SRSReporting.ReportFolder(reportList[0]), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.Model);
                            ItemUploaded(this, args);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Folder '{0}' not uploaded to report server '{1}'. ReportStructureProvoder.Restore() in provider '{2}'.\r\n.\r\n{3}",
                        itemName, SRSReporting.ReportFolder(reportList[0]), this.SqlReportingSettings.SRSReportServer, ex.ToString());
                    if (this.ItemUploadError != null)
                    {
                        ReportServerErrorEventArgs args = new ReportServerErrorEventArgs(itemName, SRSReporting.ReportFolder(reportList[0]), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.Model, ex);
                        this.ItemUploadError(this, args);
                    }
                }


                // Each report is handled on its own: a failed upload is reported and the loop goes
                // on to the next report.
                foreach (Report report in reportList)
                {
                    if (m_Cancel)
                        return;

                    if (this.ItemIndexed != null)
                    {
                        ReportServerEventArgs args = new ReportServerEventArgs(report.Name, SRSReporting.ReportFolder(report), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.Report);
                        this.ItemIndexed(this, args);
                    }

                    // True also when the report is absent on the server or the check fails with a
                    // SoapException, so such reports are uploaded.
                    if (IsReportModified(report))
                    {
                        Trace.TraceInformation("Uploading report '" + SRSReporting.ReportSRSPath(report) + "' to report server");
                        try
                        {
                            m_SRS.UploadReport(this.Provider.ProviderLicInfo, report);
                            // Runs after UploadReport so the data source binding applies to the
                            // definition just uploaded; if the upload throws, no binding is
                            // attempted.
                            m_SRS.SetReportDataSource(report);
                            if (this.ItemUploaded != null)
                            {
                                ReportServerEventArgs args = new ReportServerEventArgs(report.Name, SRSReporting.ReportFolder(report), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.Report);
                                this.ItemUploaded(this, args);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceWarning("Report '{0}' not uploaded to report server '{1}'. ReportStructureProvoder.Restore() in provider '{2}'.\r\n.\r\n{3}",
                                report.Name, SRSReporting.ReportFolder(report), this.SqlReportingSettings.SRSReportServer, ex.ToString());
                            if (this.ItemUploadError != null)
                            {
                                ReportServerErrorEventArgs args = new ReportServerErrorEventArgs(report.Name, SRSReporting.ReportFolder(report), ReportSource.FileSystem, Microsoft.SqlServer.ReportingServices2005.ItemTypeEnum.Report, ex);
                                this.ItemUploadError(this, args);
                            }
                        } // catch 
                    } // if report modified
                } // foreach (Report report in reportList)
            }
        }

        /// <summary>
        /// Checks if new data source is different form data source on SQL Server.Or if SQL Server is new and doesn't contain data source.
        /// </summary>
        /// <param name="report">SQL Reporting report.</param>
        /// <returns>true if validated data source is different form data source on SQL Server, or SQL Server is new </returns>
        public bool IsDataSourceModified(Report report)
        {
            // Starts as true, so a missing data source, or any exception during the comparison,
            // counts as modified and a restore uploads it.
            bool isModified = true;
            try
            {
                string dataSourcePath = SRSReporting.ReportFolder(report);
                // "Timezone Configuration" is the data source item name; the same name is used in
                // the data source events of RestoreStructure.
                if (m_SRS.ItemExists("Timezone Configuration", "Implementation/" + dataSourcePath))
                {
                    DataSourceDefinition srs_dsDef = m_SRS.DownloadDataSource(report);
                    DataSourceDefinition new_dsDef = ReportServerClient.CreateDataSourceDefinition(this.SqlReportingSettings);

                    // Compares a definition built from the current settings with the one
                    // downloaded from the server.
                    isModified = !ReportServerClient.AreDataSourcesEqual(new_dsDef, srs_dsDef);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Validating Data Source Failed\r\n" + ex.ToString());
            }
            return isModified;
        }

        /// <summary>
        /// Checks if new report is different form report on SQL Server.Or if SQL Server is new and doesn't contain report.
        /// </summary>
        /// <param name="report">SQL Reporting report.</param>
        /// <returns>true if validated report is different form report on SQL Server, or SQL Server is new.</returns>
        public bool IsReportModified(Report report)
        {
            // Starts as true for a report missing on the server or a SoapException; any other
            // exception is not caught here and reaches the caller.
            bool isModified = true;
            try
            {
                if (m_SRS.ItemExists(report))
                {
                    String reportDataSource = m_SRS.GetReportDataSource(report);
                    String srsReportBody = m_SRS.DownloadReport(this.SqlReportingSettings, report);
                    // Both bodies are trimmed before hashing, so leading and trailing whitespace
                    // alone never counts as a change.
                    string srsReportHash = Hash.SHA1(srsReportBody.Trim());

                    string reportBody = ReportsManager.LoadReportDefinition(report);
                    String newReportHash = Hash.SHA1(reportBody.Trim());

                    // A report with no data source bound on the server counts as modified even
                    // when its body hash matches, so a restore binds it again.
                    isModified = !srsReportHash.Equals(newReportHash) || String.IsNullOrEmpty(reportDataSource);
                }
            }
            catch (SoapException ex)
            {
                Trace.TraceError("Validating Report Failed\r\n" + ex.ToString());
            }
            return isModified;
        }

        #endregion

        #region Public properties
        private ProviderReference Provider
        {
            get
            {
                return m_ProviderReference;
            }
        }

        /// <summary>
        /// Gets or sets value indicating if validating or restoring process should be canceled.
        /// </summary>
        public bool Cancel
        {
            // Never reset by this class: once set, every later ValidateStructure-driven restore
            // stops at its first check until it is set back to false.
            get { return m_Cancel; }
            set { m_Cancel = value; }
        }

        private SQLReportingSettings SqlReportingSettings
        {
            get
            {
                // Read through Provider on each use, so uploads use the settings current at that
                // moment.
                return Provider.SQLReportingSettings;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.m_SRS.Dispose();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !m_IsDisposed)
            {
                this.m_SRS.Dispose();
                this.m_IsDisposed = true;
            }
        }
        #endregion
        #region Destructor

        ~ReportStructureValidator()
        {
            Dispose();
        }
        #endregion
    }
}

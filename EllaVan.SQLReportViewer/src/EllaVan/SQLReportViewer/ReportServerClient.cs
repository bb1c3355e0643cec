/*
 * Wraps an SRS_Util connection to a Reporting Services server and turns local report files into
 * catalog operations. Each Connect overload records the URL, connects and then validates the
 * endpoint. Uploads work in a fixed order: the parent folders are created first, from the root
 * down, and then the definition bytes read from disk are sent. Reports are bound to a shared data
 * source by reference, and definitions are downloaded as UTF-8 text. All path translation goes
 * through SRSReporting, so a report's location on disk decides its catalog path and its shared
 * data source folder.
 */
using System;
using System.Text;
using Microsoft.SqlServer.ReportingServices2005;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.IO;
using EllaVanLib.SRS;

namespace EllaVan.SQLReportViewer
{
    public class ReportServerClient : IDisposable
    {
        /// <summary>
        /// Every server call in this class goes through this one helper, which Dispose releases.
        /// </summary>
        private SRS_Util srs = new SRS_Util();
        /// <summary>
        /// Set once Dispose(bool) has run with disposing true; only that method reads it.
        /// </summary>
        private bool disposed;
        private string url;

        public ReportServerClient()
        {
            srs.DirFlg = false; // set Mounted Drive flag
        }

        public void Connect(string url)
        {
            // The URL is stored before connecting, so ReportServerUrl returns it even when Connect
            // or validation throws.
            this.url = url;
            srs.Connect(url);

            // Validate that this is an SRS instance and not some other Endpoint.
            this.ValidateReportServer();
        }

        public void Connect(string url, string userName, string password)
        {
            this.url = url; 
            srs.Connect(url, userName, password);

            // Validate that this is an SRS instance and not some other Endpoint.
            this.ValidateReportServer();
        }

        public void Connect(string url, string userName, string password, bool windowsAuthentication)
        {
            this.url = url;
            srs.Connect(url, userName, password, windowsAuthentication);
            
            // Validate that this is an SRS instance and not some other Endpoint.
            this.ValidateReportServer();
        }

        public void ValidateReportServer()
        {
            srs.ValidateServer();
        }

        public void UploadReport(sessioninterfaces.IChangeReporterProviderLicInfo providerLicInfo, Report report)
        {
            UploadReport(providerLicInfo, report, Resources.SRS_DefaultDataSourceName);
        }

        /// <summary>
        /// A null or empty data source name is rejected with ReportUploadException before any
        /// folder is created or any file is opened.
        /// </summary>
        public void UploadReport(sessioninterfaces.IChangeReporterProviderLicInfo providerLicInfo, Report report, string dataSourceName)
        {
            if (String.IsNullOrEmpty(dataSourceName))
            {
                throw new ReportUploadException(LocalizedResources.LocalizedString39());
            }

            // The report's parent folder chain must exist before CreateReport is called with that
            // folder as the parent.
            CreateReportFolders(report);

            using (FileStream stream = File.Open(report.SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The buffer is sized to the whole file, and the file's raw bytes are sent as the
                // report definition.
                byte[] definition = new byte[stream.Length];
                stream.Read(definition, 0, definition.Length);
                srs.CreateReport(report.Name, SRSReporting.GetParent(SRSReporting.ReportSRSPath(report)), true, definition, null);
            }
        }
        
        /// <summary>
        /// Keeps the report's existing data source entries and changes only the first one,
        /// replacing its item with a reference to the shared data source in the report's top
        /// folder. If the report has no data sources, indexing element 0 throws.
        /// </summary>
        public void SetReportDataSource(Report report)
        {
            DataSource[] dataSourceList = srs.GetItemDataSources(SRSReporting.ReportSRSPath(report));
            DataSourceReference objDataRef = new DataSourceReference();
            objDataRef.Reference = SRSReporting.DataSource(report);

            dataSourceList[0].Item = objDataRef;
            srs.SetItemDataSources(SRSReporting.ReportSRSPath(report), dataSourceList);
        }

        private void CreateReportFolders(Report report)
        {
            CreateFolders(SRSReporting.GetParent(SRSReporting.ReportSRSPath(report)));
        }

        /// <summary>
        /// Recurses toward the root before creating anything, so ancestors are created before their
        /// children. For /A/B, with the root folder string as the separator, it first handles /A,
        /// whose parent is the root, so A is created under the root and then B is created under /A.
        /// </summary>
        private void CreateFolders(string folder)
        {
            string subFolder = SRSReporting.GetParent(folder);
            string name = SRSReporting.GetDirectoryName(folder);

            if (subFolder != Resources.RS_RootFolder)
            {
                CreateFolders(subFolder);
            }
            // Folders that already exist are left alone, which lets uploads be repeated.
            if (!srs.ItemExists(name, subFolder))
            {
                srs.CreateFolder(name, subFolder, null);
            }
        }

        /// <summary>
        /// Throws ReportUploadException when the settings are not configured for SRS; otherwise it
        /// fetches the definition at the report's catalog path and decodes it as UTF-8.
        /// </summary>
        public string DownloadReport(EllaVan.ChangeReporterConfigurator.SQLReportingSettings settings, Report report)
        {
            if (!CommonFuncs.IsSettingsConfiguredSRS(settings))
            {
                throw new ReportUploadException(LocalizedResources.LocalizedString65());
            }

            byte[] bytes = srs.GetReportDefinition(SRSReporting.ReportSRSPath(report));
            string reportDefinintion = UTF8Encoding.UTF8.GetString(bytes);
            return reportDefinintion;
        }

        /// <summary>
        /// The argument is used as a catalog path exactly as given.
        /// </summary>
        public string DownloadReport(string report)
        {
            byte[] bytes = srs.GetReportDefinition(report);
            string reportDefinintion = UTF8Encoding.UTF8.GetString(bytes);
            return reportDefinintion;
        }

        public DataSourceDefinition DownloadDataSource(Report report)
        {
            return srs.GetDataSourceContents(SRSReporting.DataSource(report));
        }

        /// <summary>
        /// Returns the name of the report's first data source, or an empty string when the list is
        /// null or empty.
        /// </summary>
        public string GetReportDataSource(Report report)
        {
            string rsDataSource = String.Empty;
            DataSource[] dataSourceList = srs.GetItemDataSources(SRSReporting.ReportSRSPath(report));
                    if (dataSourceList != null && dataSourceList.Length > 0)
                    {
                        DataSource dataSource = dataSourceList[0];
                        rsDataSource = dataSource.Name;
                    }
            return rsDataSource;
        }

        /// <summary>
        /// Builds the definition from the settings and stores it under the default name in the
        /// report's top-level folder.
        /// </summary>
        public void UploadDataSource(EllaVan.ChangeReporterConfigurator.SQLReportingSettings settings, Report report)
        {
            if (!CommonFuncs.IsSettingsConfiguredSRS(settings))
            {
                throw new ReportUploadException(LocalizedResources.LocalizedString65());
            }

            DataSourceDefinition dataSourceDefinition = CreateDataSourceDefinition(settings);
            UploadDataSource(dataSourceDefinition, SRSReporting.ReportFolder(report), Resources.SRS_DefaultDataSourceName);
        }

        public void UploadDataSource(DataSourceDefinition dataSourceDefinition, string folder, string dataSourceName)
        {
            // Only one folder level is created here, directly under the root, so folder must be a
            // single name and not a nested path.
            if (srs.ItemExists(folder, Resources.RS_RootFolder) == false)
                srs.CreateFolder(folder, Resources.RS_RootFolder, null);
            srs.CreateDataSource(dataSourceName, Resources.RS_RootFolder + folder, true, dataSourceDefinition, null);
        }

        public bool ItemExists(Report report)
        {
            return ItemExists(report.Name, ReportSRSSettings.GetParent(SRSReporting.ReportSRSPath(report)));
        }

        public bool ItemExists(string name, string parent)
        {
            return itemExists(name, parent);
        }

        /// <summary>
        /// Checks every ancestor from the root down before checking the item itself, and returns
        /// false at the first missing link. For name R and parent /A/B, it asks for A under the
        /// root, then B under /A, then R under /A/B.
        /// </summary>
        private bool itemExists(string name, string parent)
        {
            if (parent == Resources.RS_RootFolder)
            {
                return srs.ItemExists(name, parent);
            }
            bool res = itemExists(SRSReporting.GetDirectoryName(parent), SRSReporting.GetParent(parent));
            if (res == false)
            {
                return res;
            }
            // At this point res is true, so the result is simply whether the item exists under
            // parent.
            res &= srs.ItemExists(name, parent);
            return res;
        }

        /// <summary>
        /// Creates the data source definition.
        /// </summary>
        public static DataSourceDefinition CreateDataSourceDefinition(EllaVan.ChangeReporterConfigurator.SQLReportingSettings settings)
        {
            DataSourceDefinition dataSourceDefinition = new DataSourceDefinition();

            string connString = EllaVanLib.DB_Utils.GetConnectionString(settings.SQLServer, settings.DataBase);

            dataSourceDefinition.ConnectString = connString;

            // When integrated security is off, the SQL user and password are stored on the server
            // with the data source; otherwise Integrated retrieval is used and no credentials are
            // set.
            if (!settings.IsIntegratedSecurityEnabled)
            {
                dataSourceDefinition.CredentialRetrieval = CredentialRetrievalEnum.Store;
                dataSourceDefinition.UserName = settings.User;
                dataSourceDefinition.Password = settings.Password;
            }
            else
            {
                dataSourceDefinition.CredentialRetrieval = CredentialRetrievalEnum.Integrated;
            }

            dataSourceDefinition.Enabled = true;
            // Under the XmlSerializer Specified pattern used by web service proxies, Enabled is
            // only sent when EnabledSpecified is true, and ImpersonateUser is left out.
            dataSourceDefinition.EnabledSpecified = true;
            dataSourceDefinition.Extension = "SQL";
            dataSourceDefinition.ImpersonateUserSpecified = false;
            dataSourceDefinition.Prompt = null;
            dataSourceDefinition.WindowsCredentials = false;

            return dataSourceDefinition;
        }

        public string[] ReportFolderItems(ReportFolder folder)
        {
            return ReportFolderItems(SRSReporting.ItemSRSPath(folder));
        }

        public string[] ReportFolderItems(string folder)
        {
            CatalogItem[] catalogItemList = srs.ListChildren(folder, false);
            // Only the names are kept; the type and path of each catalog item are dropped.
            string[] foldersAndReports = Array.ConvertAll<CatalogItem, string>(catalogItemList, delegate(CatalogItem item) { return item.Name; });
            return foldersAndReports;
        }

        /// <summary>
        /// Compares the fields that CreateDataSourceDefinition sets, including the password. Prompt
        /// and ImpersonateUser are not compared.
        /// </summary>
        public static bool AreDataSourcesEqual(DataSourceDefinition dataSourceDefinition1, DataSourceDefinition dataSourceDefinition2)
        {
            return (dataSourceDefinition1.Enabled == dataSourceDefinition2.Enabled &&
                dataSourceDefinition1.ConnectString == dataSourceDefinition2.ConnectString &&
                dataSourceDefinition1.EnabledSpecified == dataSourceDefinition2.EnabledSpecified &&
                dataSourceDefinition1.Extension == dataSourceDefinition2.Extension &&
                dataSourceDefinition1.WindowsCredentials == dataSourceDefinition2.WindowsCredentials &&
                dataSourceDefinition1.CredentialRetrieval == dataSourceDefinition2.CredentialRetrieval &&
                dataSourceDefinition1.UserName == dataSourceDefinition2.UserName &&
                dataSourceDefinition1.Password == dataSourceDefinition2.Password);
        }

        public void Dispose()
        {
            // The helper is released here and again inside Dispose(true).
            srs.Dispose();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (disposing && !this.disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                srs.Dispose();
                disposed = true;
            }
        }

        ~ReportServerClient()
        {
            Dispose();
        }

        /// <summary>
        /// Holds the URL from the most recent Connect call, or null if Connect was never called.
        /// </summary>
        public string ReportServerUrl
        {
            get
            {
                return url;
            }
        }

        public void GenerateModel(string dataSource, string model, string parent)
        {
            srs.GenerateModel(dataSource, model, parent, null);
        }

        public ItemTypeEnum GetItemType(string itemPath)
        {
            return srs.GetItemType(itemPath);
        }
        public void DeleteItem(string item)
        {
            srs.DeleteItem(item);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using EllaVan.SQLReportViewer.Subscription;
using System.Security.Cryptography.X509Certificates;
using EllaVan.CommonHelper;

namespace EllaVan.SQLReportViewer
{
    /// <summary>
    /// Represents SQLRaporting report uploader.
    /// </summary>
    public class ReportUploader
    {
        /// <summary>
        /// The only instance is the static one exposed through Uploader.
        /// </summary>
        private ReportUploader() 
        {
        }

        private static ReportUploader m_Uploader = new ReportUploader();
        /// <summary>
        /// Gets report uploader.
        /// </summary>
        static public ReportUploader Uploader
        {
            get
            {
                return m_Uploader;
            }
        }
        
        /// <summary>
        /// Uploads saved configurations to SQLReporting services.
        /// Called from the Change Reporter Console assembly.
        /// </summary>
        /// <param name="managedObjectName">Name of the configuration item (e.g. "Active Directory")</param>
        public void UploadReports(string managedObjectName)
        {
            // With an empty provider name the thread key is managedObjectName alone, e.g. "Active
            // Directory".
            UploadReports(managedObjectName, string.Empty);
        }

        /// <summary>
        /// Uploads saved configurations to SQLReporting services.
        /// Called from the Change Reporter Console assembly.
        /// </summary>
        /// <param name="managedObjectName">Name of the configuration item (e.g. "Active Directory")</param>
        /// <param name="providerName">Name of the Provider</param>
        public void UploadReports(string managedObjectName, string providerName)
        {
            // time to make a background thread that will upload reports and create subscriptions.
            try
            {
                // Key of the background thread; one thread is kept per key.
                string uploaderName = managedObjectName + providerName;

                // close previously opened ReportUploader 
                if (m_Uploaders.ContainsKey(uploaderName))
                {
                    // At most one thread per key: an earlier thread for the same key is aborted
                    // and replaced by a new one.
                    m_Uploaders[uploaderName].Abort();
                    m_Uploaders.Remove(uploaderName);
                }

                // Runs on the new thread; the surrounding try covers only the setup, not
                // exceptions thrown inside RunReportUploadingProcess.
                ParameterizedThreadStart reportUploader = delegate (object param)
                {
                    ReportUploader.UploadParameters uploadParam = (ReportUploader.UploadParameters)param;
                    SharedFuncs.RunReportUploadingProcess(uploadParam.ManagedObjectName, uploadParam.ProviderName);
                };

                m_Uploaders.Add(uploaderName, new Thread(reportUploader));
                ReportUploader.UploadParameters reportUploadingParam = new ReportUploader.UploadParameters();
                reportUploadingParam.ManagedObjectName = managedObjectName;
                reportUploadingParam.ProviderName = providerName;

                // The parameters are passed as a boxed copy of the struct, so the thread does not
                // share these locals.
                m_Uploaders[uploaderName].Start(reportUploadingParam);
            }
            catch (Exception e)
            {
                Trace.TraceError("EllaVan UploadReports: \r\n" + e.ToString());
            }
        }

        private void reportUploader_ParameterizedThreadStart(object param)
        {
            ReportUploader.UploadParameters reportUploadingParam = (ReportUploader.UploadParameters)param;
            EllaVan.SQLReportViewer.Subscription.SharedFuncs.RunReportUploadingProcess(reportUploadingParam.ManagedObjectName, reportUploadingParam.ProviderName);
        }

        /// <summary>
        /// Started threads stay in the dictionary after they finish, until a new upload with the
        /// same key replaces them.
        /// </summary>
        private Dictionary<string, Thread> m_Uploaders = new Dictionary<string, Thread>();
        private struct UploadParameters 
        {
            public string ManagedObjectName;
            public string ProviderName;
        }
    }

}

// The part's plain-named resources, lost from the tree and written in their plainest form: the report
// server's root folder and the upload texts (EllaVan.Resources, which the files of namespace
// EllaVan.SQLReportViewer read), and the synchronization progress texts (Properties.Resources,
// ReportSynchronizer).
namespace EllaVan
{
    internal static class Resources
    {
        /// <summary>The report server's root folder, and the separator of its paths.</summary>
        internal const string RS_RootFolder = "/";

        /// <summary>The shared data source the uploaded reports use.</summary>
        internal const string SRS_DefaultDataSourceName = EllaVan.SQLReportViewer.SRSReporting.DATA_SOURCE_NAME;

        private static readonly System.Collections.Generic.Dictionary<string, string> texts = new System.Collections.Generic.Dictionary<string, string>
        {
            { "STR_CONNECTING_SRS", "Connecting to the report server..." },
            { "STR_CONN_TO_SRS_ON", "Connect to the report server" },
            { "STR_SRS_CONN_FAILED", "Cannot connect to the report server {0}. Enter the credentials to connect with." },
            { "STR_UPL_INSTALLING_DATASOURCE", "Installing the data source..." },
            { "STR_UPL_INSTALLING_REPORT", "Installing report {0}..." },
            { "STR_UPL_WARN_CANNOT_UPLOAD_REPORTENTITY", "Cannot upload {0}: {1}" },
        };

        /// <summary>The text of a named string; the name itself when there is none.</summary>
        internal static string LangRes(string name)
        {
            string text;
            return texts.TryGetValue(name, out text) ? text : name;
        }
    }
}

namespace EllaVan.SQLReportViewer.Properties
{
    internal static class Resources
    {
        internal const string Comparing_structures = "Comparing the report structures...";
        internal const string Updating_datasource = "Updating the data source...";
        internal const string Force_recreation_rdl = "Recreating the reports...";
        internal const string Updating_report = "Updating report {0}...";
    }
}

// Part of EllaVanLib, missing from the tree and written from its callers (156 SQL Report Viewer): the
// client of the report server's web service (SQL Server Reporting Services 2005 SOAP endpoint
// ReportService2005.asmx under the report server address it is given), with the checks the viewer makes
// before it uploads or shows reports.
using System;
using System.Net;
using Microsoft.SqlServer.ReportingServices2005;

namespace EllaVanLib.SRS
{
    public class SRS_Util : ReportingService2005
    {
        public const string ServicePage = "ReportService2005.asmx";

        /// <summary>Reports live on a mounted drive rather than the report server (the viewer sets false).</summary>
        public bool DirFlg { get; set; }

        /// <summary>Points the client at the report server address (http://host/ReportServer), as the current Windows user.</summary>
        public void Connect(string reportServerUrl)
        {
            Url = ServiceUrl(reportServerUrl);
            Credentials = CredentialCache.DefaultCredentials;
        }

        public void Connect(string reportServerUrl, string userName, string password)
        {
            Connect(reportServerUrl, userName, password, false);
        }

        /// <summary>With windowsAuthentication the current user's credentials are sent; otherwise the given ones.</summary>
        public void Connect(string reportServerUrl, string userName, string password, bool windowsAuthentication)
        {
            Url = ServiceUrl(reportServerUrl);
            if (windowsAuthentication || string.IsNullOrEmpty(userName))
                Credentials = CredentialCache.DefaultCredentials;
            else
                Credentials = new NetworkCredential(userName, password);
        }

        /// <summary>Asks the server for its root folder: a server that does not answer as a report server throws.</summary>
        public void ValidateServer()
        {
            ListChildren("/", false);
        }

        /// <summary>Whether an item named name stands directly in the folder parent ("/" for the root).</summary>
        public bool ItemExists(string name, string parent)
        {
            CatalogItem[] items = ListChildren(string.IsNullOrEmpty(parent) ? "/" : parent, false);
            if (items == null)
                return false;
            foreach (CatalogItem item in items)
                if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        private static string ServiceUrl(string reportServerUrl)
        {
            if (reportServerUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                return reportServerUrl;
            return reportServerUrl.TrimEnd('/') + "/" + ServicePage;
        }
    }

    /// <summary>Which roles a caller asks for; only Default builds the viewer's own role.</summary>
    public enum RoleFilter
    {
        Default,
        All
    }

    /// <summary>The state of a background import or connection.</summary>
    public enum ImportState
    {
        NotStarted,
        Running,
        Completed,
        EError
    }

    /// <summary>Base of the background import steps.</summary>
    public abstract class ImportHandlerBase
    {
    }
}

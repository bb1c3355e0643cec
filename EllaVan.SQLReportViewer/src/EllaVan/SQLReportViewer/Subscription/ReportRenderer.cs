// A type of namespace EllaVan.SQLReportViewer.Subscription that the part declares but lost, written from
// its callers (SharedFuncs, SubscriptionDeliveryController, SubscriptionFiltersUserControl, StepThree):
// renders a report on the report server in a chosen format. The formats come from the server's web
// service (ListExtensions); the rendering is the server's URL access over HTTP
// ({server}?{path}&rs:Command=Render&rs:Format={format}&{parameter}={value}…).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using EllaVanLib.SRS;
using Microsoft.SqlServer.ReportingServices2005;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class ReportRenderer
    {
        private readonly string reportServerUrl;

        public ReportRenderer(string reportServerUrl)
        {
            this.reportServerUrl = reportServerUrl;
        }

        public List<AvailableReportExtension> GetRenderingExtensions(Report report)
        {
            return GetRenderingExtensions(report, false);
        }

        /// <summary>The server's rendering formats; with visibleOnly, only those it offers to users.</summary>
        public List<AvailableReportExtension> GetRenderingExtensions(Report report, bool visibleOnly)
        {
            List<AvailableReportExtension> result = new List<AvailableReportExtension>();
            using (SRS_Util srs = new SRS_Util())
            {
                srs.Connect(reportServerUrl);
                foreach (Extension extension in srs.ListExtensions(ExtensionTypeEnum.Render))
                {
                    if (visibleOnly && !extension.Visible)
                        continue;
                    result.Add(new AvailableReportExtension { Name = extension.LocalizedName ?? extension.Name, Extension = FileExtension(extension.Name), RenderingExtensionFormat = extension.Name });
                }
            }
            return result;
        }

        /// <summary>The report rendered by the server in the extension's format, with the set's values.</summary>
        public byte[] RenderReport(Report report, AvailableReportExtension extension, ReportParametersSet parametersSet)
        {
            StringBuilder url = new StringBuilder(reportServerUrl.TrimEnd('/'));
            url.Append('?').Append(Uri.EscapeDataString(SRSReporting.ReportSRSPath(report)).Replace("%2F", "/"));
            url.Append("&rs:Command=Render&rs:Format=").Append(Uri.EscapeDataString(extension.RenderingExtensionFormat));
            if (parametersSet != null)
                foreach (Microsoft.Reporting.WinForms.ReportParameter parameter in parametersSet.ToReportParameterList())
                    foreach (string value in parameter.Values)
                        url.Append('&').Append(Uri.EscapeDataString(parameter.Name)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
            using (WebClient client = new WebClient())
            {
                client.UseDefaultCredentials = true;
                return client.DownloadData(url.ToString());
            }
        }

        /// <summary>Renders the report into the file at path.</summary>
        public void RenderReport(Report report, AvailableReportExtension extension, ReportParametersSet parametersSet, ref string path)
        {
            File.WriteAllBytes(path, RenderReport(report, extension, parametersSet));
        }

        /// <summary>A number that changes when the offered formats change (their names, extensions and formats, in order).</summary>
        public static string GetExtensionListHashCode(List<AvailableReportExtension> extensions)
        {
            StringBuilder text = new StringBuilder();
            foreach (AvailableReportExtension extension in extensions)
                text.Append(extension.Name).Append('|').Append(extension.Extension).Append('|').Append(extension.RenderingExtensionFormat).Append(';');
            return EllaVanLib.Crypto.Hash.SHA1(text.ToString());
        }

        /// <summary>The file the offered formats are kept in (beside the subscriptions, in the common application data).</summary>
        public static string ExtensionListPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "EllaVan", "Subscriptions", "ReportExtensions.xml"); }
        }

        /// <summary>Keeps the offered formats, so a subscription made against them can be checked later.</summary>
        public static void SaveExtensionList(List<AvailableReportExtension> extensions)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ExtensionListPath));
            File.WriteAllText(ExtensionListPath, EllaVanLib.XmlUtility.Obj2XmlStr(extensions));
        }

        private static string FileExtension(string format)
        {
            switch ((format ?? string.Empty).ToUpperInvariant())
            {
                case "EXCEL": return "xls";
                case "WORD": return "doc";
                case "IMAGE": return "tif";
                case "HTML4.0":
                case "HTML3.2": return "htm";
                default: return (format ?? string.Empty).ToLowerInvariant();
            }
        }
    }
}

/*
 * Builds HTML pages for a report folder or for a single report, and reads the item kind and name
 * back out of a link URI that contains the report-path fragment. Both page builders wrap a header,
 * a label and a body from BuildFolderContent or BuildReportContent in shared opening and closing
 * fragments. A folder body lists on-top reports first, then child folders, then the remaining
 * reports. Each entry gets an icon only when the icon file named by InstallPathSettings exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using EllaVan.SubscriptionHelper;
using EllaVan.SQLReportViewer;

internal sealed class ReportHtmlBuilder
{
    #region DefineConstants

    /// <summary>
    /// In BuildReportContent, server paths longer than this many characters are cut to this length
    /// and given a fixed suffix.
    /// </summary>
    private const int MaxServerPathLength = 320;

    #endregion DefineConstants

    public static string GetFolderSegment()
    {
        return StringDecoder.LookupString(-310043938);
    }

    public static string GetReportSegment()
    {
        return StringDecoder.LookupString(-310043957);
    }

    public static string GetFolderLinkType()
    {
        return StringDecoder.LookupString(-310043962);
    }

    public static string GetDefaultSegment()
    {
        return StringDecoder.LookupString(-310044354);
    }

    /// <summary>
    /// Takes the text after the last report segment, skipping one separator character, up to the
    /// last occurrence of a fixed terminator. A URI that is not a report URI, or whose extracted
    /// text differs from the folder link type, is treated as a report.
    /// </summary>
    public static ItemKind GetLinkType(Uri uri)
    {
        string linkTypeStr = string.Empty;

        if (IsReportUri(uri) == true)
        {
            string hrefValue = uri.ToString();
            int start = hrefValue.LastIndexOf(GetReportSegment()) + GetReportSegment().Length + 1;
            int end = hrefValue.LastIndexOf(StringDecoder.LookupString(-310044361));

            linkTypeStr = hrefValue.Substring(start, end - start);
        }

        if (linkTypeStr == GetFolderLinkType())
            return ItemKind.Folder;

        return ItemKind.Report;
    }

    /// <summary>
    /// Returns everything after the last folder segment plus one separator character, or an empty
    /// string when the URI is not a report URI.
    /// </summary>
    public static string GetItemName(Uri uri)
    {
        string reportName = string.Empty;            

        if (IsReportUri(uri) == true)
        {
            string hrefValue = uri.ToString();
            int start = hrefValue.LastIndexOf(GetFolderSegment());

            reportName = hrefValue.Substring(start + GetFolderSegment().Length + 1);
        }

        return reportName;
    }

    public static bool IsReportUri(Uri uri)
    {
        return ContainsReportPath(uri.ToString());
    }

    public static bool ContainsReportPath(string uriStr)
    {
        return uriStr.Contains(StringDecoder.LookupString(-310044369));
    }

    #region BuildFileSystemFunctions

    /// <summary>
    /// Both page builders concatenate the same opening, separator, label and closing fragments;
    /// only the prefix and the body differ.
    /// </summary>
    public static string BuildFolderHtml(ReportFolder folder, InstallPathSettings configuration)
    {
        StringBuilder xmlBuilder = new StringBuilder();

        xmlBuilder.Append(string.Concat(
            StringDecoder.LookupString(-310044377),
            GetFolderPrefix(folder),
            StringDecoder.LookupString(-310044253),
            LabelBuilder.BuildLabel(),
            BuildFolderContent(folder, configuration),
            StringDecoder.LookupString(-310044273)));

        return xmlBuilder.ToString();
    }

    public static string BuildReportHtml(Report report, InstallPathSettings configuration)
    { 
        StringBuilder xmlBuilder = new StringBuilder();

        xmlBuilder.Append(string.Concat(
            StringDecoder.LookupString(-310044377),
            GetReportPrefix(report),
            StringDecoder.LookupString(-310044253),
            LabelBuilder.BuildLabel(),
            BuildReportContent(report, configuration),
            StringDecoder.LookupString(-310044273)));

        return xmlBuilder.ToString();
    }

    private static string GetFolderPrefix(ReportFolder folder)
    {
        return StringDecoder.LookupString(-310023033);
    }

    private static string GetReportPrefix(Report report)
    {
        return StringDecoder.LookupString(-310033357);
    }

    /// <summary>
    /// The body starts with a fixed heading that includes a resource text, followed by the entries.
    /// Reports are split by two complementary FindAll passes, so each report appears exactly once.
    /// On-top reports come before the child folders and the rest come after them, and each group
    /// keeps its list order.
    /// </summary>
    private static string BuildFolderContent(ReportFolder folder, InstallPathSettings configuration)
    {
        StringBuilder xmlBuilder = new StringBuilder();

        xmlBuilder.Append(StringDecoder.LookupString(-310044172) + UiResources.GetStringResource1() + StringDecoder.LookupString(-310026812));
        xmlBuilder.Append(StringDecoder.LookupString(-310026784));
        xmlBuilder.Append(StringDecoder.LookupString(-310031352));

        foreach (Report report in GetTopMaximizedReports(folder))
            AppendReport(configuration, xmlBuilder, report);

        foreach (ReportFolder childFolder in folder.Folders)
            AppendFolder(configuration, xmlBuilder, childFolder);

        foreach (Report report in GetBottomMaximizedReports(folder))
            AppendReport(configuration, xmlBuilder, report);

        xmlBuilder.Append(StringDecoder.LookupString(-310033572));

        return xmlBuilder.ToString();
    }

    private static List<Report> GetTopMaximizedReports(ReportFolder folder)
    {
        List<Report> reports = folder.Reports;

        return reports.FindAll(report => report.IsOnTop);
    }

    private static List<Report> GetBottomMaximizedReports(ReportFolder folder)
    {
        List<Report> reports = folder.Reports;

        return reports.FindAll(report => !report.IsOnTop);
    }

    private static void AppendReport(InstallPathSettings configuration, StringBuilder xmlBuilder, Report report)
    {
        ReportDocument reportDocument = new ReportDocument(report);
        // The icon path is looked up by report type. The icon markup is emitted only when that
        // file exists on disk, so a missing icon leaves a text-only entry.
        string Href = configuration.GetPathsByReportType()[report.Type];

        xmlBuilder.Append(StringDecoder.LookupString(-310031354));
        if (File.Exists(Href) == true)
        {
            xmlBuilder.Append(StringDecoder.LookupString(-310044208));
            xmlBuilder.Append(StringDecoder.LookupString(-310044213) + report.Name + StringDecoder.LookupString(-310044635));
            xmlBuilder.Append(StringDecoder.LookupString(-310044642) + Href + StringDecoder.LookupString(-310044592));
            xmlBuilder.Append(StringDecoder.LookupString(-310031193));
        }

        xmlBuilder.Append(string.Concat(
            StringDecoder.LookupString(-310044594),
            report.Name,
            StringDecoder.LookupString(-310044635),
            DisplayNameFormatter.NormalizeDisplayName(report.DisplayName),
            StringDecoder.LookupString(-310044516)));

        // The name from ReportDocument goes through HtmlConverter before insertion, while
        // report.Name and the normalized display name are inserted unchanged.
        xmlBuilder.Append(StringDecoder.LookupString(-310044532)
                           + EllaVanLib.HTML.HtmlConverter.ConvertHtmlSpecialChars(reportDocument.GetReportName())
                           + StringDecoder.LookupString(-310031193));

        xmlBuilder.Append(StringDecoder.LookupString(-310031213));
    }

    private static void AppendFolder(InstallPathSettings configuration, StringBuilder xmlBuilder, ReportFolder folder)
    {
        xmlBuilder.Append(StringDecoder.LookupString(-310031354));
        // All folder entries share one icon path from GetSharedPath and, like report entries,
        // include the icon only when that file exists.
        if (File.Exists(configuration.GetSharedPath()) == true)
        {
            xmlBuilder.Append(StringDecoder.LookupString(-310044208));
            xmlBuilder.Append(StringDecoder.LookupString(-310044445) + folder.Name + StringDecoder.LookupString(-310044635));
            xmlBuilder.Append(StringDecoder.LookupString(-310042818) + configuration.GetSharedPath() + StringDecoder.LookupString(-310044592));
            xmlBuilder.Append(StringDecoder.LookupString(-310031193));
        }

        xmlBuilder.Append(string.Concat(
            StringDecoder.LookupString(-310042879),
            folder.Name,
            StringDecoder.LookupString(-310044635),
            DisplayNameFormatter.NormalizeDisplayName(folder.DisplayName),
            StringDecoder.LookupString(-310044516)));

        xmlBuilder.Append(StringDecoder.LookupString(-310031213));
    }

    /// <summary>
    /// The single-report body shows the display name as its heading, an optional icon, and the
    /// escaped, highlighted report name. When a server path is configured, it also shows that path.
    /// Example: a 400-character server path keeps its first 320 characters plus the fixed suffix,
    /// while a 320-character path is shown whole.
    /// </summary>
    private static string BuildReportContent(Report report, InstallPathSettings configuration)
    {
        ReportDocument reportDocument = new ReportDocument(report);
        string Href = configuration.GetPathsByReportType()[report.Type];
        StringBuilder xmlBuilder = new StringBuilder();

        xmlBuilder.Append(StringDecoder.LookupString(-310044172) + report.DisplayName + StringDecoder.LookupString(-310026812));
        xmlBuilder.Append(StringDecoder.LookupString(-310026784));
        xmlBuilder.Append(StringDecoder.LookupString(-310031352));

        if (File.Exists(Href) == true)
        {
            xmlBuilder.Append(StringDecoder.LookupString(-310042800));
            xmlBuilder.Append(StringDecoder.LookupString(-310044642) + Href + StringDecoder.LookupString(-310042712));
            xmlBuilder.Append(StringDecoder.LookupString(-310042718));
        }

        xmlBuilder.Append(StringDecoder.LookupString(-310042732));
        // Escaping happens before highlighting, so the highlighted word is matched against the
        // already escaped text.
        xmlBuilder.Append(HighlightText(EllaVanLib.HTML.HtmlConverter.ConvertHtmlSpecialChars(reportDocument.GetReportName()), StringDecoder.LookupString(-310042641))
                           + StringDecoder.LookupString(-310042718));
        xmlBuilder.Append(StringDecoder.LookupString(-310033572));
        xmlBuilder.Append(StringDecoder.LookupString(-310026784));

        string serverPath = configuration.GetServerPath();
        if (!string.IsNullOrEmpty(serverPath))
        {
            xmlBuilder.Append(StringDecoder.LookupString(-310031331));
            xmlBuilder.Append(StringDecoder.LookupString(-310042661));

            if (serverPath.Length > MaxServerPathLength)
                serverPath = serverPath.Substring(0, MaxServerPathLength) + StringDecoder.LookupString(-310042683);

            xmlBuilder.Append(StringDecoder.LookupString(-310043098) + serverPath);
            xmlBuilder.Append(StringDecoder.LookupString(-310026812));
        }

        return xmlBuilder.ToString();
    }

    /// <summary>
    /// Inserts a fixed fragment before every occurrence of word, but appends the closing fragment
    /// only once, at the end of the text. Text that does not contain the word is returned
    /// unchanged.
    /// </summary>
    private static string HighlightText(string text, string word)
    {
        if (text.Contains(word))
        {
            text = text.Replace(word, StringDecoder.LookupString(-310043036) + word);
            text += StringDecoder.LookupString(-310043050);
        }

        return text;
    }

    #endregion BuildFileSystemFunctions
}

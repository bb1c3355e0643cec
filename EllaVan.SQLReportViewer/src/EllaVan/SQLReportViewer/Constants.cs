// Plain-named constants and texts of the part, lost from the tree and written from their callers
// (SharedFuncs, CommonFuncs, SubscriptionUpgrader, SubscriptionManager, ReportHtmlBuilder,
// SubscriptionDocumentBuilder), in their plainest form.
namespace EllaVan.SQLReportViewer
{
    internal static class Constants
    {
        /// <summary>The report upload tool and its switches (/ManagedObject="…" /Provider="…").</summary>
        internal static class CommandLineSwitches
        {
            internal const string ExeName = "synch_reports.exe";
            internal const string ManagedObject = "ManagedObject";
            internal const string Provider = "Provider";
            internal const string SwitchIndicator = "/";
        }

        /// <summary>Separates the name=value pairs of a provider link's parameters.</summary>
        internal const string ParametersDelimiter = "&";
    }

    /// <summary>Where the change reporter is installed (InstallPathSettings).</summary>
    internal static class ConfigurationSettings
    {
        /// <summary>The change reporter's program folder (where the console and its plug-ins are), with a trailing separator.</summary>
        internal static string GetChangeReporterInstallPath()
        {
            return System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        }
    }

    namespace Localization
    {
        internal static class SQLReportViewerUiStrings
        {
            internal const string ReportServerBlock = "the report server address";
            internal const string SqlDatabaseBlock = "the database name";
            internal const string SqlUserBlock = "the SQL Server user name";
            internal const string SqlPasswordBlock = "the SQL Server password";
            internal const string SqlConnectionParametersMessageTemplate = "The reporting settings are incomplete: {0} is not set.";
        }
    }
}

namespace EllaVan.SQLReportViewer.Subscription
{
    /// <summary>Report server rendering formats and the file extensions older subscriptions stored for them (SubscriptionUpgrader).</summary>
    internal static class ReportViewerValues
    {
        internal const string CSVExtension = "csv";
        internal const string CSVFormat = "CSV";
        internal const string XLSExtension = "xls";
        internal const string XLSFormat = "EXCEL";
        internal const string ExcelOpenXmlFormatName = "xlsx";
        internal const string XLSXFormat = "EXCELOPENXML";
        internal const string XMLFormatName = "xml";
        internal const string XMLFormat = "XML";
        internal const string RPXFormatName = "rpl";
        internal const string RPXExtension = "RPL";
        internal const string PDFFormatName = "pdf";
        internal const string PDFExtension = "PDF";
        internal const string HTMLFormatName = "htm";
        internal const string HTMLExtension = "HTML4.0";
        internal const string WordFormatName = "doc";
        internal const string DOCXExtension = "WORD";
    }

    internal static class SubscriptionDefaults
    {
        /// <summary>The extension of a subscription's file.</summary>
        internal const string SubscriptionFileExtension = "subscription";
    }

    internal static class MessageResources
    {
        internal const string SubscriptionDirectory = "subscription folder";

        internal static string CannotAccessDirectory()
        {
            return "Cannot access the {0} \"{1}\".";
        }
    }

    internal static class Strings
    {
        internal const string SSRSPdfNoRenderers = "The report server {0} cannot render reports as PDF.";
    }
}

/// <summary>The label at the top of the report and subscription pages.</summary>
internal static class LabelBuilder
{
    internal static string BuildLabel()
    {
        return "<div class=\"label\">SQL Report Viewer</div>";
    }
}

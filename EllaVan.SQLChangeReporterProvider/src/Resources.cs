// The provider's resource classes (Resources, ResourcesEx, Images), whose .resx files and designer
// classes were not in the tree. Their values here are plain texts made from the names and from how the
// code uses them; the icons and images are the system's.
using System.Drawing;

namespace EllaVan.SQLChangeReporterProvider
{
    internal static class Resources
    {
        public static Icon GetIcon() { return SystemIcons.Application; }
        public static string SQLCRProviderName { get { return "SQL Change Reporter"; } }
        /// <summary>The configuration of a managed object the console holds none for: the provider on, no recipients, no DML settings yet (SQLUserControl fills in the default rules).</summary>
        public static string SQLDefaultConfiguration { get { return "<SQLConfiguration><EnableProvider>true</EnableProvider></SQLConfiguration>"; } }
        /// <summary>The licensing page's address is not in the tree.</summary>
        public static string LicenseLink { get { return string.Empty; } }
        public static Image sqlBanner { get { return SystemIcons.Information.ToBitmap(); } }
        public static Image settingsIcon { get { return SystemIcons.Application.ToBitmap(); } }
    }

    internal static class ResourcesEx
    {
        public static string CannotOpenDialogMessage { get { return "The quick report cannot be shown."; } }
        public static string CannotRunCommandMessage { get { return "The command cannot be run."; } }
        public static string DatesNotFall { get { return "No two different snapshots of the server fall within the dates selected."; } }
        public static string MessageBoxCaption { get { return "SQL Change Reporter"; } }
        public static string ReportExtHTML { get { return ".html"; } }
        public static string ReportExtXML { get { return ".xml"; } }
        public static string Session { get { return "Session"; } }
        public static string ReportProgressLabelText_Init { get { return "Starting..."; } }
        public static string ReportProgressLabelText_FormShown { get { return "Generating the report..."; } }
        public static string ReportProgressLabelText_Finished { get { return "The report is ready."; } }
        public static string ReportProgressLabelText_NotFinished { get { return "The report was not finished."; } }
    }

    internal static class Images
    {
        public static Image sqlReportsIcon { get { return SystemIcons.Information.ToBitmap(); } }
        public static Image dmlIcon { get { return SystemIcons.Application.ToBitmap(); } }
        public static Image dmlNotificationsIcon { get { return SystemIcons.Information.ToBitmap(); } }
    }
}

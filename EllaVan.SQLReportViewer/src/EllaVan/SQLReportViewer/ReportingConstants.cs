/*
 * Holds fixed names that other classes look up, exposed as read-only static properties backed by
 * static readonly fields; HiddenReportFolderName, for example, is compared case-insensitively by
 * ReportFolder.IsHiddenReportFolder to drop folders from the rendered folder page.
 */
namespace EllaVan.SQLReportViewer
{
    public static class ReportingConstants
    {
        /// <summary>
        /// Changing this value changes which top-level folder ReportFolderUserControl leaves out of
        /// its page.
        /// </summary>
        private static readonly string hiddenFolderName = "z.wComSync";
        private static readonly string reportLinkCustomProperyName = "Drilled down reports";
        private static readonly string intervalParameterName = "timeInterval";
        private static readonly int intervalParameterDefaultIndex = 0;
        private static readonly string reportOnTopPatter = "IsOnTop";
        
        public static int IntervalParameterDefaultIndex { get { return intervalParameterDefaultIndex; } }
        public static string IntervalParameterName { get { return intervalParameterName; } }

        public static string HiddenReportFolderName { get { return hiddenFolderName; } }
        public static string LinkedReportsCustomPropertyName { get { return reportLinkCustomProperyName; } }

        public static string IsOnTopCustomPropertyName
        {
            get { return reportOnTopPatter; }
        }
    }
}

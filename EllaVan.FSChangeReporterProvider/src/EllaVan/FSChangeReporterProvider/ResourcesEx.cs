// The provider's ResourcesEx resource class, whose .resx and designer class were not in the tree
// (as 090's). Its values are plain texts made from the names and from how the code uses them; the
// images are the system's icons.
using System.Drawing;

namespace EllaVan.FSChangeReporterProvider
{
    internal static class ResourcesEx
    {
        /// <summary>Takes the session's name.</summary>
        public static string SessionLabel { get { return "Session {0}"; } }
        public static string SuccessStatus { get { return "Success"; } }
        public static string WarningStatus { get { return "Warning"; } }
        public static string ErrorStatus { get { return "Error"; } }
        public static Image Success { get { return SystemIcons.Information.ToBitmap(); } }
        public static Image Warning { get { return SystemIcons.Warning.ToBitmap(); } }
        public static Image Error { get { return SystemIcons.Error.ToBitmap(); } }
        public static string MessageBoxCaption { get { return "File Server Change Reporter"; } }
        public static string CannotRunCommandMessage { get { return "The command cannot be run."; } }
        public static string CannotOpenDialogMessage { get { return "The session cannot be shown."; } }
        /// <summary>Between the parts of a report's file name.</summary>
        public static string delimiter { get { return "_"; } }
    }
}

// Part of EllaVan.PENProvider, missing from the tree and written from its caller (SessionUserControl):
// the session page's texts and status images. Its resources are not in the tree: the texts are their
// own names and the images the system's icons.
using System.Drawing;

internal static class ResourcesEx
{
    internal static string SuccessStatus { get { return "SuccessStatus"; } }
    internal static string WarningStatus { get { return "WarningStatus"; } }
    internal static string ErrorStatus { get { return "ErrorStatus"; } }
    /// <summary>A format: {0} is the session's name.</summary>
    internal static string SessionLabel { get { return "SessionLabel {0}"; } }
    internal static string CannotRunCommandMessage { get { return "CannotRunCommandMessage"; } }
    internal static string CannotOpenDialogMessage { get { return "CannotOpenDialogMessage"; } }
    internal static Image Success { get { return SystemIcons.Information.ToBitmap(); } }
    internal static Image Warning { get { return SystemIcons.Warning.ToBitmap(); } }
    internal static Image Error { get { return SystemIcons.Error.ToBitmap(); } }
}

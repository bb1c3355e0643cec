// The provider's resource classes (ProviderStrings, ConfigurationResources), whose .resx files and
// designer classes were not in the tree. Their values here are plain texts made from how the code uses
// them (the accessors' names tell nothing); the icons and images are the system's.
using System.Drawing;

namespace EllaVan.SCChangeReporterProvider
{
    internal static class ProviderStrings
    {
        public static string GetText01() { return "Select the changes to report"; }
        public static string GetText02() { return "Specify the report recipients"; }
        public static string GetText04() { return "Configure audit on the servers"; }
        /// <summary>The managed object type's name.</summary>
        public static string GetText07() { return "Computer Collection"; }
        /// <summary>Takes the configuration's text (its recipients).</summary>
        public static string GetText08() { return "Report recipients: {0}"; }
        /// <summary>The configuration used when the console holds none: the defaults.</summary>
        public static string GetText09() { return "<SCConfiguration />"; }
        public static string GetText10() { return "Reports the changes made to the configuration of Windows servers."; }
        public static string GetText11() { return "Windows Server Change Reporter"; }
        /// <summary>Takes the kinds of change reported.</summary>
        public static string GetText12() { return "Reported changes: {0}"; }
        /// <summary>The provider's name (SCMLib.ResourcesEx.WSCR_PROVIDER_INST_PATH finds it by it).</summary>
        public static string GetText13() { return "Windows Server"; }
        public static string GetText14() { return "Mails the change report to its recipients."; }
        public static string GetText15() { return "Collects the changes of the servers' configuration."; }
        /// <summary>Takes the console's part of the name and the managed object's name.</summary>
        public static string GetText16() { return "{0} Windows Server Change Reporter {1}"; }
        public static string GetText17() { return "Windows Server Change Reporter"; }
        public static string GetText19() { return "The server is not in the previous session."; }
        public static string GetText20() { return "Select a server to see its errors."; }
        public static string GetText22() { return "The report is ready."; }
        public static string GetText23() { return "The report was aborted."; }
        public static string GetText24() { return "No errors."; }
        /// <summary>The community page (the text of the link that opens it).</summary>
        public static string GetText25() { return "http://www.ellavan.com/community.html"; }
        public static string GetErrorCaption() { return "Windows Server Change Reporter"; }
        public static Icon GetIconLarge() { return SystemIcons.Application; }
        public static Icon GetIconSmall() { return SystemIcons.Application; }
        public static Icon GetIconWarning() { return SystemIcons.Warning; }
    }

    internal static class ConfigurationResources
    {
        /// <summary>The notice of an expired licence; its link is the 15 characters from 93.</summary>
        public static string GetText26() { return "The licence of the Windows Server Change Reporter has expired; its changes are not reported. Renew a licence to go on."; }
        /// <summary>The page the licence notices link to.</summary>
        public static string GetText27() { return "http://www.ellavan.com/"; }
        public static string GetText28() { return "Send the change reports to:"; }
        /// <summary>Takes the run's date and time in four parts.</summary>
        public static string GetText29() { return "{0} {1} {2} {3}"; }
        public static string GetText31() { return "The report was aborted."; }
        /// <summary>Takes the address of the demo page.</summary>
        public static string GetText32() { return "{0}"; }
        /// <summary>The notice of a missing licence; its link is the 15 characters from 72.</summary>
        public static string GetMessageText() { return "The Windows Server Change Reporter is not licensed on this computer. To buy its licence and report the changes, follow the link."; }
        public static string GetTitleText() { return "Generating the report..."; }
        public static Image GetBitmapHeader() { return SystemIcons.Information.ToBitmap(); }
        public static Image GetBitmapWarning() { return SystemIcons.Warning.ToBitmap(); }
    }
}

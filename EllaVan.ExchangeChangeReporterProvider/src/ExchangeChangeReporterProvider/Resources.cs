// The provider's resource classes (Manager, ResourceEx, ResourcesEx, _Resources,
// ChangeReporterProvider_Constants), whose .resx files and designer classes were not in the tree.
// Their values here are plain texts made from the names and from how the code uses them; the icons and
// images are the system's.
using System.Drawing;

namespace EllaVan.ExchangeChangeReporterProvider
{
    internal static class Manager
    {
        public static string ProviderName { get { return "Exchange"; } }
        public static string ProviderDisplayName { get { return "Exchange Change Reporter"; } }
        public static string ProviderDescription { get { return "Reports the changes made to the Exchange organization of a domain."; } }
        public static Icon SmallIcon { get { return SystemIcons.Application; } }
        public static Icon MediumIcon { get { return SystemIcons.Application; } }
        public static Icon LargeIcon { get { return SystemIcons.Application; } }
        public static string ManagedObjectTypeName { get { return "Domain"; } }
        public static Icon ManagedObjectTypeLargeIcon { get { return SystemIcons.Application; } }
        public static string ManagedObjectTypeProviderDescription { get { return "Exchange changes of the domain"; } }
        /// <summary>Comma-separated product codes of the installed product (none here).</summary>
        public static string ProductCodes { get { return string.Empty; } }
        public static string ProductName { get { return "EllaVan Change Reporter for Exchange"; } }
        public static string ProductCode { get { return string.Empty; } }
        public static string DBProductVersion { get { return "1"; } }
        public static string DBScriptName { get { return "ECR.sql"; } }
        /// <summary>The provider's number in the product database: sessioninterfaces.eSessionProvider.EXCR.</summary>
        public static string DBProductCode { get { return "30"; } }
        /// <summary>Takes the configuration's text.</summary>
        public static string ProviderConfig { get { return "Exchange Change Reporter report recipients: {0}"; } }
        public static string TaskDescription1 { get { return "Collects the changes of the Exchange organization."; } }
        public static string TaskDescription2 { get { return "Mails the change report to its recipients."; } }
        public static string ProviderTaskPanelCaption { get { return "Exchange Change Reporter"; } }
        /// <summary>Takes the managed object's name.</summary>
        public static string ProviderTaskName { get { return "EllaVan Exchange Change Reporter {0}"; } }
    }

    internal static class ResourceEx
    {
        /// <summary>The product's short name: its registry key and web code.</summary>
        public static string Ecr { get { return "ECR"; } }
        public static string Settings_RegInstallPath { get { return "InstallPath"; } }
        /// <summary>The engine's file name, appended to the install path.</summary>
        public static string EngineModule { get { return "ExchangeChangeReporter.exe"; } }
    }
}

namespace ExchangeChangeReporterProvider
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
        public static string ErrorTitle { get { return "Error"; } }
        public static string OperationPanelInProgress { get { return "Generating the report..."; } }
        public static string OperationPanelRepFinished { get { return "The report is ready."; } }
        public static string OperationPanelRepFailed { get { return "The report failed."; } }
        public static string CannotRunCommandMessage { get { return "The command cannot be run."; } }
        public static string CannotOpenDialogMessage { get { return "The session cannot be shown."; } }
    }

    internal static class _Resources
    {
        /// <summary>Takes the session's managed object type.</summary>
        public static string SessionSelectedTypeLabel { get { return "Selected Type ({0}):"; } }
    }

    internal static class ChangeReporterProvider_Constants
    {
        public static string SessionLabel { get { return "Exchange Change Reporter Session"; } }
        public static string PBProgressString { get { return "Generating the report..."; } }
        public static string SuccessString { get { return "The run completed without errors."; } }
    }
}

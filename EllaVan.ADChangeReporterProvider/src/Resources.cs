// The provider's resource classes (Resource, Resources, MessageFormatter), whose .resx files and designer
// classes were not in the tree. Their values are plain texts made from the names and from how the code
// uses them; the icons are the system's.
using System.Drawing;

namespace EllaVan.ADChangeReporterProvider
{
    internal static class Resource
    {
        public static string ProviderName { get { return "ActiveDirectory"; } }
        public static string ProviderDisplayName { get { return "EllaVan Change Reporter for AD"; } }
        public static string ProviderDescription { get { return "Reports the changes made to the objects of an Active Directory domain."; } }
        public static Icon ad_icon { get { return SystemIcons.Application; } }
        public static Icon ad_icon24 { get { return SystemIcons.Application; } }
        public static Icon ad_icon36 { get { return SystemIcons.Application; } }
        public static Icon class_icon { get { return SystemIcons.Application; } }
        public static string ManObjName { get { return "Domain"; } }
        public static string ManObjProvDescription { get { return "Active Directory changes of the domain"; } }
        /// <summary>Takes the configuration's text (or its image's name), the alerts' plural name and the list of rules.</summary>
        public static string ConfigurationStringRepresentation { get { return "{0}" + System.Environment.NewLine + "{1}:" + System.Environment.NewLine + "{2}"; } }
        /// <summary>The product's key under HKLM\SOFTWARE\Ellavan, and its value that holds the install folder.</summary>
        public static string ProductInstallDir { get { return "Change Reporter for AD"; } }
        public static string CurrentVersionRegEntry { get { return "InstallPath"; } }
        public static string mon_name { get { return "ADCRMonitor.exe"; } }
        /// <summary>The engine's file name, appended to the install folder.</summary>
        public static string controller { get { return "ADCRController.exe"; } }
        public static string LastAuditLog { get { return "Last audit log"; } }
        /// <summary>Takes the managed object's name.</summary>
        public static string TaskNameFormat { get { return "EllaVan AD Change Reporter {0}"; } }
        /// <summary>Comma-separated product codes of the installed product (none here).</summary>
        public static string ProductCodes { get { return string.Empty; } }
        public static string ProductName { get { return "EllaVan Change Reporter for AD"; } }
        public static string ProductCode { get { return "ADCR"; } }
        public static string TargetDbVersion { get { return "1"; } }
        public static string DBScriptName { get { return "ADCR.sql"; } }
        public static string SessionInterfacesLicenseImpl_ReturnPathToApplicationDatabase { get { return "The provider keeps no application database."; } }
        /// <summary>The provider's number in the product database: sessioninterfaces.eSessionProvider.ADCR.</summary>
        public static string Product_code { get { return "10"; } }
        public static string AuditTaskDescription { get { return "Collects the changes of the domain's objects."; } }
        public static string RTTaskDescription { get { return "Sends the real-time alerts of the domain's changes."; } }
        /// <summary>The shared memory segment's prefix (the managed object's name follows) and the state written before a run.</summary>
        public static string SMT_DATA_FILE { get { return "ADCR_SM_"; } }
        public static string PREL_STATE { get { return "PRELIMINARY"; } }
        public static string SessionImportRTSwitchValueName { get { return "SessionImport"; } }
        public static string IncrementalUpdateRTSwitchValueName { get { return "IncrementalUpdate"; } }
        public static string SessionImportDaysValueName { get { return "SessionImportDays"; } }
        /// <summary>The configuration used when the console holds none: the provider off, no recipients.</summary>
        public static string settingsFileDefault { get { return "<ADCRConfiguration><EnableProvider>false</EnableProvider><MailAddresses /></ADCRConfiguration>"; } }
    }

    internal static class Resources
    {
        public static string HelpMessage { get { return "How often the domain's changes are collected."; } }
        public static string AgentsWorkInReadOnlyDescription { get { return "The agents collect the changes on the domain controllers, also on read-only ones."; } }
        /// <summary>Takes the product's name and the services its task restarts.</summary>
        public static string DisableProviderWarning { get { return "{0} restarts {1} in its task. Disable it anyway?"; } }
        public static string WarningTitle { get { return "Warning"; } }
        public static string Title { get { return "EllaVan Change Reporter for AD"; } }
        /// <summary>The product key (under HKLM\SOFTWARE\Ellavan) of the per-domain settings.</summary>
        public static string ADCRS { get { return "ADCR"; } }
        public static string SaveLoadHours { get { return "SaveLoadHours"; } }
        public static string LocalConfigurationIsNotAvailable { get { return "The agents can't be switched on for this domain from here."; } }
        public static string ChangeReporterWizardIsNotInstalled { get { return "The Change Reporter for AD wizard is not installed."; } }
    }

    internal static class MessageFormatter
    {
        public static string Message { get { return "EllaVan Change Reporter for AD"; } }
        /// <summary>Takes the tombstone lifetime needed (days).</summary>
        public static string TombStoneImpossibleToReadMsg { get { return "The domain's tombstone lifetime could not be read. Set it to {0} days?"; } }
        /// <summary>Takes the current and the needed tombstone lifetime (days).</summary>
        public static string TombStoneMessage { get { return "The domain's tombstone lifetime is {0} days, shorter than the archive's {1} days. Set it to {1} days?"; } }
        /// <summary>Takes the current tombstone lifetime.</summary>
        public static string CouldNotSetNewExpirationValue { get { return "The tombstone lifetime could not be set; it stays {0} days. "; } }
        public static string SetTombstoneManually { get { return " Set the tombstone lifetime by hand."; } }
    }
}

namespace EllaVan.ADChangeReporterProvider
{
    /// <summary>The quick report's texts (QuickReportUserControl).</summary>
    internal static class ResourcesEx
    {
        public static string MessageBoxCaption { get { return "EllaVan Change Reporter for AD"; } }
        public static string CannotRunCommandMessage { get { return "The command cannot be run."; } }
        public static string CannotOpenDialogMessage { get { return "The quick report cannot be shown."; } }
        /// <summary>The report file's name where its period can't be named.</summary>
        public static string SqlDataReporting { get { return "Report"; } }
    }

    internal static class ResourcesAD
    {
        public static string WaitMessage { get { return "Making the report..."; } }
        public static string SavingDataMessage { get { return "Saving the report..."; } }
        public static string GenerationFinished { get { return "The report is ready."; } }
        public static string IrregularEnding { get { return "The report was not finished."; } }
    }

    internal static class Notices
    {
        public static string SessionNotSelected { get { return "No two snapshots lie in the period chosen."; } }
    }
}

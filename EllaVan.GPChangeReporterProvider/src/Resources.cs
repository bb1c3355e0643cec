// The provider's resource classes (ProviderResource, ProductVersionResource, ProviderResources, GPCR_GUID),
// whose .resx files and designer classes were not in the tree. Their values are plain texts made from the
// names and from how the code uses them; the icons are the system's. GPCR_GUID is an id made for this tree.
using System.Drawing;

namespace EllaVan.GPChangeReporterProvider
{
    internal static class ProviderResource
    {
        public static string ProviderName { get { return "GroupPolicy"; } }
        public static string ProviderDisplayName { get { return "EllaVan Group Policy Change Reporter"; } }
        public static string ProviderDescription { get { return "Reports the changes made to the Group Policy objects of a domain."; } }
        public static Icon ProviderIcon { get { return SystemIcons.Application; } }
        public static Icon ProviderIconMiddle { get { return SystemIcons.Application; } }
        public static Icon ProviderIconLarge { get { return SystemIcons.Application; } }
        public static string ManagedObjectTypeName { get { return "Domain"; } }
        public static Icon ManagedObjectTypeIcon { get { return SystemIcons.Application; } }
        public static string ManagedObjectProviderDescription { get { return "Group Policy changes of the domain"; } }
        /// <summary>Takes the configuration's text (its recipients, or EmptyMailAddress).</summary>
        public static string ConfigStrRepresentationFormat { get { return "Group Policy Change Reporter report recipients: {0}"; } }
        public static string EmptyMailAddress { get { return "none"; } }
        public static string TaskDescrLine1 { get { return "Collects the changes of the domain's Group Policy objects."; } }
        public static string TaskDescrLine2 { get { return "Mails the change report to its recipients."; } }
        public static string ProviderTaskPanelCaption { get { return "Group Policy Change Reporter"; } }
        /// <summary>Takes the managed object's name.</summary>
        public static string TaskPanelCaption { get { return "EllaVan Group Policy Change Reporter {0}"; } }
        /// <summary>The engine's file name, appended to the install path.</summary>
        public static string ProviderEngineModuleName { get { return "GPChangeReporter.exe"; } }
        /// <summary>The configuration used when the console holds none: the provider off, no recipients.</summary>
        public static string settingsFileDefault { get { return "<GPCRConfiguration><EnableProvider>false</EnableProvider><MailAddresses /></GPCRConfiguration>"; } }
    }

    internal static class ProductVersionResource
    {
        /// <summary>Comma-separated product codes of the installed product (none here).</summary>
        public static string ProductCode { get { return string.Empty; } }
        public static string ProductName { get { return "EllaVan Change Reporter for Group Policy"; } }
        public static string DBVersion { get { return "1"; } }
        public static string DBScriptFileName { get { return "GPCR.sql"; } }
        /// <summary>The provider's number in the product database: sessioninterfaces.eSessionProvider.GPO.</summary>
        public static string DB_ProductCode { get { return "20"; } }
    }

    internal static class ProviderResources
    {
        /// <summary>The product setting key of the reporting database's connection.</summary>
        public static string DB_Name { get { return "GPCR"; } }
        /// <summary>The folder of the GP snapshots in the repository.</summary>
        public static string GPCR_MAIN_CONFIG_DIR { get { return "GPCR"; } }
        public static string RESET_BUTTON_ERROR_STRING { get { return "The sessions could not be loaded: {0}"; } }
        public static string FAILED_TO_APPLY_SESSION_IMPORT_SETTINGS_STRING { get { return "The session import settings could not be applied: {0}"; } }
        public static string DB_IMPORTER_ENABLE_FAILED_STRING { get { return "The session import could not be switched: {0}"; } }
        public static string SESSION_IMPO_INITIAL_ERROR_STRING { get { return "The session import page could not be loaded: {0}"; } }
        public static string GPO_INFO_LOADING_FAILED_STRING { get { return "The task settings could not be loaded: {0}"; } }
        public static string FAILED_TO_FIND_USER_NAME_STRING { get { return "The task settings name no domain."; } }
        /// <summary>Takes the error's text, its stack and the session's time.</summary>
        public static string SAVE_SESSION_TO_DB_FAILED_STRING { get { return "The session of {2} could not be stored: {0} {1}"; } }
        /// <summary>Take the session's number and the count.</summary>
        public static string SESSIONS_ADDING_PROGRESS_TEMPATE { get { return "Importing session {0} of {1}..."; } }
        public static string SESSIONS_DELETING_PROGRESS_TEMPATE { get { return "Deleting session {0} of {1}..."; } }
        public static string INCORRECT_SQL_SETTINGS_MS { get { return "The SQL Server settings are incomplete."; } }
        /// <summary>Takes the database's and the server's names.</summary>
        public static string DB_OPERSTION_WARNING_STR { get { return "The database {0} does not exist on {1}."; } }
    }

    internal static class GPCR_GUID
    {
        /// <summary>The provider's id handed to the audit tool (made for this tree).</summary>
        public static readonly string GUID_STRING = "{6b0f1c55-3d2e-4c8a-9f57-2e0b8d1a7c93}";
    }
}

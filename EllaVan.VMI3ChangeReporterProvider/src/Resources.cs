// The provider's resource classes (Resources.ProviderResource, Properties.Resources,
// Properties.Untranslatable), whose .resx files and designer classes are not in the tree. The texts are
// not recreated: each returns its own resource name (with the placeholders the code fills), the icons are
// the system's, the product codes are none. DB_ProductCode is the provider's session-provider number
// (sessioninterfaces.eSessionProvider.VMI3, 011's espVMI3); DB_version is not known, so reading
// DBversion fails (int.Parse of the name).
using System.Drawing;

namespace EllaVan.VMI3ChangeReporterProvider.Resources
{
    internal static class ProviderResource
    {
        public static string ProviderName { get { return "ProviderName"; } }
        public static string ProviderDisplayName { get { return "ProviderDisplayName"; } }
        public static string ProviderDescription { get { return "ProviderDescription"; } }
        public static Icon VMIIcon { get { return SystemIcons.Application; } }
        public static string ManagedObjectTypeName { get { return "ManagedObjectTypeName"; } }
        public static Icon VirtualServer { get { return SystemIcons.Application; } }
        public static string ManagedObjectTypeProviderDescription { get { return "ManagedObjectTypeProviderDescription"; } }
        public static string ProviderTaskDescriptionZero { get { return "ProviderTaskDescriptionZero"; } }
        public static string ProviderTaskDescriptionOne { get { return "ProviderTaskDescriptionOne"; } }
        /// <summary>Takes the configuration's recipients.</summary>
        public static string ProviderConfigStringRepresentation { get { return "ProviderConfigStringRepresentation {0}"; } }
        /// <summary>Takes the managed object's name.</summary>
        public static string ProviderTaskName { get { return "ProviderTaskName {0}"; } }
        public static string ProviderTaskPanelCaption { get { return "ProviderTaskPanelCaption"; } }
        /// <summary>Takes the provider's display name.</summary>
        public static string ChooseMailRecipientsWizardPageHeadline { get { return "ChooseMailRecipientsWizardPageHeadline {0}"; } }
        public static string MessageBoxCaption { get { return "MessageBoxCaption"; } }
        /// <summary>The configuration used when the console holds none: every setting at its default.</summary>
        public static string ProviderDefaultConfiguration { get { return "<VMICRConfiguration />"; } }
    }
}

namespace EllaVan.VMI3ChangeReporterProvider.Properties
{
    internal static class Resources
    {
        public static string DB_version { get { return "DB_version"; } }
        public static string DB_ProductCode { get { return "90"; } }
        public static string STR_EMPTY_ACCOUNT_INFO { get { return "STR_EMPTY_ACCOUNT_INFO"; } }
        public static string PasswordsNotEq { get { return "PasswordsNotEq"; } }
    }

    internal static class Untranslatable
    {
        /// <summary>Comma-separated product codes (none here).</summary>
        public static string ProductCode { get { return string.Empty; } }
        public static string ShortProductCodes { get { return string.Empty; } }
        public static string ProductName { get { return "ProductName"; } }
        public static string DBScriptName { get { return "DBScriptName"; } }
    }
}

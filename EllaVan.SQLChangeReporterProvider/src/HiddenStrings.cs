// Stand-in for the provider's hidden-string classes (Strings, ProviderStrings, ProuctVersionInfo,
// ComputerCollectionStrings of the obfuscated build), whose encoded data is not in the tree. It decodes
// nothing: each method returns its own name. The one icon among them is the system's.
using System.Drawing;

namespace EllaVan.SQLChangeReporterProvider
{
    internal static class Strings
    {
        public static string Name() { return "Strings.Name"; }
        public static string DisplayName() { return "Strings.DisplayName"; }
        public static string Description() { return "Strings.Description"; }
        public static string ManagedObjectTypeName() { return "Strings.ManagedObjectTypeName"; }
        public static Icon ManagedObjectTypeIcon() { return SystemIcons.Application; }
        public static string ManagedObjectTypeProviderDescription() { return "Strings.ManagedObjectTypeProviderDescription"; }
        public static string DomainControllers() { return "Strings.DomainControllers"; }
        public static string Empty() { return "Strings.Empty"; }
        public static string Yes() { return "Strings.Yes"; }
        public static string No() { return "Strings.No"; }
        public static string Tab() { return "Strings.Tab"; }
        public static string DoubleQuote() { return "Strings.DoubleQuote"; }
        public static string _10() { return "Strings._10"; }
        public static string _1000() { return "Strings._1000"; }
        public static string _10000() { return "Strings._10000"; }
        public static string all() { return "Strings.all"; }
    }

    internal static class ProviderStrings
    {
        public static string ProviderRegKeyPath() { return "ProviderStrings.ProviderRegKeyPath"; }
        public static string ProviderInstallPath() { return "ProviderStrings.ProviderInstallPath"; }
        public static string ProviderEngineName() { return "ProviderStrings.ProviderEngineName"; }
        public static string ProviderRuleFolder() { return "ProviderStrings.ProviderRuleFolder"; }
        public static string ProviderConfigStringRepresentation() { return "ProviderStrings.ProviderConfigStringRepresentation"; }
        public static string StringRepresentationDML() { return "ProviderStrings.StringRepresentationDML"; }
        public static string StringRepresentationHTML() { return "ProviderStrings.StringRepresentationHTML"; }
        public static string ProviderTaskPanelCaption() { return "ProviderStrings.ProviderTaskPanelCaption"; }
        public static string ProviderTaskName() { return "ProviderStrings.ProviderTaskName"; }
        public static string TaskDescription1() { return "ProviderStrings.TaskDescription1"; }
        public static string TaskDescription2() { return "ProviderStrings.TaskDescription2"; }
        public static string DBscriptName() { return "ProviderStrings.DBscriptName"; }
    }

    internal static class ProuctVersionInfo
    {
        public static string ProductCodes() { return "ProuctVersionInfo.ProductCodes"; }
        public static string ProductName() { return "ProuctVersionInfo.ProductName"; }
        public static string ProductCode() { return "ProuctVersionInfo.ProductCode"; }
        public static string ProductVersion() { return "ProuctVersionInfo.ProductVersion"; }
        public static string ProductProperty() { return "ProuctVersionInfo.ProductProperty"; }
    }

    internal static class ComputerCollectionStrings
    {
        public static string DCManagedObjectTypeGUID() { return "ComputerCollectionStrings.DCManagedObjectTypeGUID"; }
    }
}

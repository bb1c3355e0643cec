// STAND-IN for the provider's resource classes (ProviderStrings, ConfigurationResources), whose values
// are hidden behind numbered accessors and not in the tree: it decodes nothing, each text is its own
// accessor's name; the icons and images are the system's.
using System.Drawing;

namespace EllaVan.SCChangeReporterProvider
{
    internal static class ProviderStrings
    {
        public static string GetText01() { return "ProviderStrings.GetText01"; }
        public static string GetText02() { return "ProviderStrings.GetText02"; }
        public static string GetText04() { return "ProviderStrings.GetText04"; }
        /// <summary>The managed object type's name.</summary>
        public static string GetText07() { return "ProviderStrings.GetText07"; }
        /// <summary>Takes the configuration's text (its recipients).</summary>
        public static string GetText08() { return "ProviderStrings.GetText08"; }
        /// <summary>The configuration used when the console holds none: the defaults.</summary>
        public static string GetText09() { return "ProviderStrings.GetText09"; }
        public static string GetText10() { return "ProviderStrings.GetText10"; }
        public static string GetText11() { return "ProviderStrings.GetText11"; }
        /// <summary>Takes the kinds of change reported.</summary>
        public static string GetText12() { return "ProviderStrings.GetText12"; }
        /// <summary>The provider's name.</summary>
        public static string GetText13() { return "ProviderStrings.GetText13"; }
        public static string GetText14() { return "ProviderStrings.GetText14"; }
        public static string GetText15() { return "ProviderStrings.GetText15"; }
        /// <summary>Takes the console's part of the name and the managed object's name.</summary>
        public static string GetText16() { return "ProviderStrings.GetText16"; }
        public static string GetText17() { return "ProviderStrings.GetText17"; }
        public static string GetText19() { return "ProviderStrings.GetText19"; }
        public static string GetText20() { return "ProviderStrings.GetText20"; }
        public static string GetText22() { return "ProviderStrings.GetText22"; }
        public static string GetText23() { return "ProviderStrings.GetText23"; }
        public static string GetText24() { return "ProviderStrings.GetText24"; }
        /// <summary>The community page (the text of the link that opens it).</summary>
        public static string GetText25() { return "ProviderStrings.GetText25"; }
        public static string GetErrorCaption() { return "ProviderStrings.GetErrorCaption"; }
        public static Icon GetIconLarge() { return SystemIcons.Application; }
        public static Icon GetIconSmall() { return SystemIcons.Application; }
        public static Icon GetIconWarning() { return SystemIcons.Warning; }
    }

    internal static class ConfigurationResources
    {
        /// <summary>The notice of an expired licence; its link is the 15 characters from 93.</summary>
        public static string GetText26() { return "ConfigurationResources.GetText26"; }
        /// <summary>The page the licence notices link to.</summary>
        public static string GetText27() { return "ConfigurationResources.GetText27"; }
        public static string GetText28() { return "ConfigurationResources.GetText28"; }
        /// <summary>Takes the run's date and time in four parts.</summary>
        public static string GetText29() { return "ConfigurationResources.GetText29"; }
        public static string GetText31() { return "ConfigurationResources.GetText31"; }
        /// <summary>Takes the address of the demo page.</summary>
        public static string GetText32() { return "ConfigurationResources.GetText32"; }
        /// <summary>The notice of a missing licence; its link is the 15 characters from 72.</summary>
        public static string GetMessageText() { return "ConfigurationResources.GetMessageText"; }
        public static string GetTitleText() { return "ConfigurationResources.GetTitleText"; }
        public static Image GetBitmapHeader() { return SystemIcons.Information.ToBitmap(); }
        public static Image GetBitmapWarning() { return SystemIcons.Warning.ToBitmap(); }
    }
}

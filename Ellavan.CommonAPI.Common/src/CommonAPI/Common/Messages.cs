// The assembly's string resource class, whose .resx was not in the tree; written from its one
// caller (XmlFileSettingsReader), which formats the settings file path into the text.
namespace Ellavan.CommonAPI.Common
{
    internal static class Messages
    {
        internal static string FailedToLoadConfigurationException()
        {
            return "Failed to load the configuration file '{0}'.";
        }
    }
}

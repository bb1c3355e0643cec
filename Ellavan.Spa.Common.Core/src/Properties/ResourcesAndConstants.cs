// Written from their callers: resources and constants of this assembly whose classes are missing
// from the tree. Their texts are plain texts written here (the product's own texts are not to be had).
namespace Ellavan.Spa.Common.Core.Properties
{
    public partial class Resources
    {
        // DataSetCustomReader
        internal static string SID_ERR_WHILE_READING_RECORD => "An error occurred while reading a record.";
        internal static string SID_ERR_WHILE_OPENING_READER => "An error occurred while opening the reader.";

        // 170 HostLauncher (its texts in Resources.resx)
        public static string UnhandledError => ResourceManager.GetString("UnhandledError", resourceCulture);
        public static string FatalError => ResourceManager.GetString("FatalError", resourceCulture);
    }
}

namespace Ellavan.Spa.Common.Core
{
    // PersistentCollectionHelper
    internal static class IxdevoCommonCoreResources
    {
        internal static string CannotLoadMessage => "Cannot load {0}.";
        internal static string CachedItemsCaption => "cached items";
    }

    // HostHealthDataProviderFactory
    internal static class AssemblyProperties
    {
        internal static string HostStat => "HostStat.dat";
    }

    // ManagedObjectConfigurationHelper: a line of a list file that starts with this is a comment.
    internal static class Constants
    {
        internal const string CommentSymbol = "#";
    }

    // EmailReportHelper: the email log level values.
    internal static class LogSeverity
    {
        internal const string INFO = "INFO";
        internal const string WARNINGS = "WARNINGS";
        internal const string ERRORS = "ERRORS";
    }
}

namespace Ellavan.Spa.Common.Core.Reports.Email
{
    public sealed partial class EmailReportHelper
    {
        // The title of the change report email.
        private const string LogReportTitle = "Activity Summary";
    }
}

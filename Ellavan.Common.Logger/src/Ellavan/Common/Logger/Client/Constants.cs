using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;
using Ellavan.Common.Logger.ObjectModel.MessageFormatting;

namespace Ellavan.Common.Logger.Client;

/// <summary>
/// TracingDirectoryName reads the configured log file name, not the path used by
/// DirectoryListenerInfo.Path.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Created once per process and read on every property access.
    /// </summary>
    private static readonly LoggerConfiguration _constants = new LoggerConfiguration();

    /// <summary>
    /// Name of the directory, where log files will be stored
    /// </summary>
    public static string TracingDirectoryName => _constants.GetLogFileName();
}

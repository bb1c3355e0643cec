using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;
using Ellavan.Common.Logger.ObjectModel.MessageFormatting;

namespace Ellavan.Common.Logger.ObjectModel
{
    /// <summary>
    /// Settings for one directory of rolling trace files; a new instance starts with every value
    /// taken from LoggerConfiguration.
    /// </summary>
    public class DirectoryListenerInfo
    {
        /// <summary>
        /// Shared by all instances, so every default comes from one configuration object created
        /// once per process.
        /// </summary>
        private static readonly LoggerConfiguration Configuration = new LoggerConfiguration();

        public DirectoryListenerInfo()
        {
            Name = Configuration.GetApplicationName();
            Path = Configuration.GetLogFilePath();
            Level = Configuration.GetDefaultLevel();
            // When true, the listener gets a default TraceSource, which the Logger overloads
            // without a source write to.
            HasDefaultSource = Configuration.IsEnabledByDefault();
            FilesCount = Configuration.GetMaxBackups();
            LogSize = Configuration.GetBackupThreshold();
            Formatter = Configuration.GetMessageFormatter();
            HeaderOptions = Configuration.GetHeaderOptions();
        }

        /// <summary>
        /// Name of file listener
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Directory, where log files will be stored
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// <see cref="TraceLevel"/>
        /// </summary>
        public TraceLevel Level { get; set; }

        /// <summary>
        /// Indicates wherer log will have default TraceSource
        /// </summary>
        public bool HasDefaultSource { get; set; }

        /// <summary>
        /// Amount of files in directory
        /// </summary>
        public int FilesCount { get; set; }

        /// <summary>
        /// Paired with FilesCount as the rollover limits; Logger.UpdateDirectoryListener changes
        /// both together.
        /// </summary>
        public int LogSize { get; set; }

        /// <summary>
        /// <see cref="IMessageFormatter"/>
        /// </summary>
        public IMessageFormatter Formatter { get; set; }

        /// <summary>
        /// <see cref="HeaderOptions"/>
        /// </summary>
        public HeaderOptions HeaderOptions { get; set; }

        /// <summary>
        /// Leaves out Formatter, HeaderOptions and HasDefaultSource, so two instances with the same
        /// text may still differ.
        /// </summary>
        public override string ToString()
        {
            return $"DirectoryListenerInfo: Name = {Name}, Path = {Path}, Level = {Level}, Files count = {FilesCount}, Log size = {LogSize}";
        }
    }
}

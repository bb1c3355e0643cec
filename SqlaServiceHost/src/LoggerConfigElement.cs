/*
 * Maps a logger settings element from the configuration file: a trace level name, a log size and a
 * file count, each optional with a default, plus a default collection of logFile child entries.
 * Every value lives in the base element's indexed property storage, so reads and writes go through
 * the same keys as the parsed attributes.
 */
using System.Configuration;

internal sealed class LoggerConfigElement : ConfigurationElement
{
    // The configuration system creates the element through this constructor.
    public LoggerConfigElement()
    {
    }

    /// <summary>
    /// Builds an element in code, with no configuration file; the values go through the same
    /// indexed storage that parsed attributes use.
    /// </summary>
    public LoggerConfigElement(string level, int logSize, int filesCount)
    {
        this.Level = level;
        this.LogSize = logSize;
        this.FilesCount = filesCount;
    }

    /// <summary>
    /// The level is kept as text here. The logging setup parses it into a trace level and ignores
    /// any name that fails to parse.
    /// </summary>
    [ConfigurationProperty("level", IsRequired = false, DefaultValue = "Info")]
    public string Level
    {
        get
        {
            return (string)this["level"];
        }
        set
        {
            this["level"] = value;
        }
    }

    [ConfigurationProperty("logSize", IsRequired = false, DefaultValue = 80)]
    public int LogSize
    {
        get
        {
            return (int)this["logSize"];
        }
        set
        {
            this["logSize"] = value;
        }
    }

    [ConfigurationProperty("filesCount", IsRequired = false, DefaultValue = 10)]
    public int FilesCount
    {
        get
        {
            return (int)this["filesCount"];
        }
        set
        {
            this["filesCount"] = value;
        }
    }

    /// <summary>
    /// Marked as the default collection, so logFile entries can appear directly inside the element
    /// without a wrapping logFiles tag.
    /// </summary>
    [ConfigurationCollection(typeof(LogFileCollection), AddItemName = "logFile")]
    [ConfigurationProperty("logFiles", IsDefaultCollection = true)]
    public LogFileCollection LogFiles
    {
        get
        {
            return (LogFileCollection)this["logFiles"];
        }
        set
        {
            this["logFiles"] = value;
        }
    }
}

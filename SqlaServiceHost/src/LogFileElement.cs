using System.Configuration;

// Written from its callers (LoggerConfigElement, LoggingSetup, ConfigSectionHandler.BuildReport): one
// <logFile name="..." level="..."/> entry of the logger settings, the trace source it names and its level.
internal sealed class LogFileElement : ConfigurationElement
{
    [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
    public string Name
    {
        get { return (string)this["name"]; }
        set { this["name"] = value; }
    }

    [ConfigurationProperty("level", IsRequired = false, DefaultValue = "Info")]
    public string Level
    {
        get { return (string)this["level"]; }
        set { this["level"] = value; }
    }
}

/// <summary>
/// The logFile entries of the logger settings, keyed by trace source name.
/// </summary>
internal sealed class LogFileCollection : ConfigurationElementCollection
{
    protected override ConfigurationElement CreateNewElement()
    {
        return new LogFileElement();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
        return ((LogFileElement)element).Name;
    }
}

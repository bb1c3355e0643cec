/*
 * Maps a configuration element with majorNumber, minorNumber and directory attributes onto typed
 * properties. Each property reads and writes the base ConfigurationElement indexer by attribute
 * name. The parameterless constructor lets the configuration system create instances while reading
 * a file.
 */
using System.Configuration;

public sealed class VersionConfigElement : ConfigurationElement
{
    public VersionConfigElement()
    {
    }

    public VersionConfigElement(int majorNumber, int minorNumber, string directory)
    {
        this.Directory = directory;
        this.MajorNumber = majorNumber;
        this.MinorNumber = minorNumber;
    }

    [ConfigurationProperty("majorNumber")]
    public int MajorNumber
    {
        get { return (int)this["majorNumber"]; }
        set { this["majorNumber"] = value; }
    }

    [ConfigurationProperty("minorNumber")]
    public int MinorNumber
    {
        get { return (int)this["minorNumber"]; }
        set { this["minorNumber"] = value; }
    }

    [ConfigurationProperty("directory")]
    public string Directory
    {
        get { return (string)this["directory"]; }
        set { this["directory"] = value; }
    }
}

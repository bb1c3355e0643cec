using System.Configuration;
using Ellavan.Common;

/// <summary>
/// The constructor sets the protocol mask at once, so a mask of 0 is stored explicitly rather than
/// left as the attribute default.
/// </summary>
public sealed class SslConfigElement : ConfigurationElement
{
    // The configuration system builds the element from the host's .config through this one.
    public SslConfigElement()
    {
    }

    public SslConfigElement(int sslProtocolMask)
    {
        SslProtocolMask = sslProtocolMask;
    }

    [ConfigurationProperty("sslProtocolMask", IsRequired = false, DefaultValue = 0)]
    public int SslProtocolMask
    {
        get { return (int)this[XmlElementPropertyNames.SslProtocolMask]; }
        set { this[XmlElementPropertyNames.SslProtocolMask] = value; }
    }
}

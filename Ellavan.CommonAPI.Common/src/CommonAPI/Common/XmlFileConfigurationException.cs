// Missing from the tree; written from its caller: XmlFileSettingsReader wraps every failure to load
// a settings file in it, with the path in the message and the failure as the inner exception.
using System;

namespace Ellavan.CommonAPI.Common
{
    [Serializable]
    public class XmlFileConfigurationException : Exception
    {
        public XmlFileConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

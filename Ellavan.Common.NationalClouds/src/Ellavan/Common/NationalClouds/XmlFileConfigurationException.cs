// Written from its callers: the one exception type that settings file read failures are wrapped in.
using System;

namespace Ellavan.Common.NationalClouds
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

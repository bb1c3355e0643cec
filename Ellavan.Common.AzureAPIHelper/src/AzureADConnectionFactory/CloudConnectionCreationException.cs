using System;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    /// <summary>
    /// Missing from the tree; written from its caller (102's ConnectionFactoryWrapper): a cloud
    /// connection could not be created, with the cause as inner exception.
    /// </summary>
    [Serializable]
    public class CloudConnectionCreationException : Exception
    {
        public CloudConnectionCreationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

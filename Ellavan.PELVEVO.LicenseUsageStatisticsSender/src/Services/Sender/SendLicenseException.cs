using System;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    /// <summary>
    /// The usage report could not be delivered; the inner exception tells why.
    /// </summary>
    [Serializable]
    public sealed class SendLicenseException : Exception
    {
        public SendLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        private SendLicenseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

using System;
using Ellavan.Spa.Common.ReflectionLogger;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    /// <summary>
    /// Represents setting to connect to DC Receiver REST API
    /// </summary>
    public interface IRestApiDcReceiverConfiguration : IEquatable<IRestApiDcReceiverConfiguration>
    {
        string Account { get; }
        /// <summary>
        /// MaskValue keeps the password hidden in logged output.
        /// </summary>
        [MaskValue]
        string Password { get; }
        string Domain { get; }
        string ServerUrl { get; }
    }
}

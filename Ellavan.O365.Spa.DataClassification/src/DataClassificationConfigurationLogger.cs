// Written from its caller (DcReceiverManagerBase, when configuration logging is on): writes a data
// classification configuration to the log, as 120's ConfigurationLogger writes a managed object's
// (public properties through the reflection logger, the REST password masked).
using System;
using System.Globalization;
using Common.Logging;
using Ellavan.O365.Spa.Core.DataClassification.Configuration;

namespace Ellavan.O365.Spa.DataClassification
{
    internal static class DataClassificationConfigurationLogger
    {
        public static void LogConfiguration(this IDataClassificationConfiguration configuration, ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            logger.InfoFormat(CultureInfo.InvariantCulture, "Data classification configuration:{0}{1}", Environment.NewLine,
                Ellavan.Common.Sit.ReflectionLogger.GetObjectPublicPropertiesDescription(configuration, typeof(IDataClassificationConfiguration)));
        }
    }
}

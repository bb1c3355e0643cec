/*
 * Groups the four read-only parts of data classification settings: REST API receiver, classifier,
 * DC receiver and health log.
 */
using Ellavan.O365.Spa.DcLib.Core;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public interface IDataClassificationConfiguration
    {
        IRestApiDcReceiverConfiguration RestApiConfiguration { get; }
        IClassifierConfiguration ClassifierConfiguration { get; }
        DcReceiverConfiguration DcReceiverConfiguration { get; }
        HealthLogConfiguration HealthLogConfiguration { get; }
    }
}

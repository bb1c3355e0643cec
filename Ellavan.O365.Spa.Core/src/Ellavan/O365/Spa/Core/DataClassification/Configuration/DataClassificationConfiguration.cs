/*
 * Groups four configuration sections, for the REST API receiver, the classifier, the receiver and
 * the health log, behind settable properties. Nothing is created here, so each section stays null
 * until a caller assigns it.
 */
using Ellavan.O365.Spa.DcLib.Core;

namespace Ellavan.O365.Spa.Core.DataClassification.Configuration
{
    public class DataClassificationConfiguration : IDataClassificationConfiguration
    {
        private IRestApiDcReceiverConfiguration _restApiconfiguration;
        private IClassifierConfiguration _classifierConfiguration;
        /// <summary>
        /// Unlike the two interface-typed sections above, the receiver and health log sections are
        /// held as concrete classes.
        /// </summary>
        private DcReceiverConfiguration _dcReceiverConfiguration;
        private HealthLogConfiguration _healthLogConfiguration;

        public IRestApiDcReceiverConfiguration RestApiConfiguration
        {
            get => _restApiconfiguration;
            set => _restApiconfiguration = value;
        }

        public IClassifierConfiguration ClassifierConfiguration
        {
            get => _classifierConfiguration;
            set => _classifierConfiguration = value;
        }

        public DcReceiverConfiguration DcReceiverConfiguration
        {
            get => _dcReceiverConfiguration;
            set => _dcReceiverConfiguration = value;
        }

        public HealthLogConfiguration HealthLogConfiguration
        {
            get => _healthLogConfiguration;
            set => _healthLogConfiguration = value;
        }
    }
}

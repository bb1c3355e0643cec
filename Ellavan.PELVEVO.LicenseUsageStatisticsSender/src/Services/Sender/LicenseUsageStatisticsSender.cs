/*
 * Runs one reporting pass. It reads the license usage configuration, converts it to XML and posts
 * it through the request sender. Any send failure is wrapped in SendLicenseException. Only after
 * the send succeeds are the sent trial licenses recorded and removed from the trial cache. A
 * failed send therefore leaves the cache as it was for a later pass.
 */
using System;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal sealed class LicenseUsageStatisticsSender
    {
        private readonly ILicenseConfigurationReader _reader;
        private readonly IXmlLicenseUsageConfigurator _xmlConfigurator;
        private readonly IRequestSender _sender;
        private readonly ITrialLicensesService _trialLicensesService;

        public LicenseUsageStatisticsSender(
            ILicenseConfigurationReader reader, IXmlLicenseUsageConfigurator xmlConfigurator,
            IRequestSender sender, ITrialLicensesService trialLicensesService)
        {
            _reader = reader;
            _xmlConfigurator = xmlConfigurator;
            _sender = sender;
            _trialLicensesService = trialLicensesService;
        }

        public void Send()
        {
            var configuration = _reader.GetConfiguration();
            SendXml(configuration);
        }

        private void SendXml(LicenseUsageConfiguration configuration)
        {
            // Nothing is sent, and the trial service is not touched, when there are no usage
            // entries and no trial entries.
            if (configuration.LicensesUsageInformation.Count == 0 &&
                configuration.TrialLicensesInformation.Count == 0)
            {
                System.Diagnostics.Trace.TraceInformation("Empty xml.");
                return;
            }

            var xmlForSend = _xmlConfigurator.ConvertTo(configuration);

            EllaVan.CommonHelper.Tracing.TraceHelper.TraceVerbose(
                "Sending the xml file with license usage data.\n'{0}'", xmlForSend);

            try
            {
                _sender.SendXml(xmlForSend);
            }
            catch (Exception e)
            {
                // Throwing here skips the two trial-license updates below, so licenses are never
                // marked as sent unless the request succeeded.
                throw new SendLicenseException(e.Message, e);
            }

            // The service skips expired licenses when recording, but RemoveSentCachedTrialLicenses
            // below removes every sent counter from the cache, expired or not.
            _trialLicensesService
                .SaveNotExpiredSentTrialLicenses(configuration.TrialLicensesInformation);

            _trialLicensesService
                .RemoveSentCachedTrialLicenses(configuration.TrialLicensesInformation);
        }
    }
}

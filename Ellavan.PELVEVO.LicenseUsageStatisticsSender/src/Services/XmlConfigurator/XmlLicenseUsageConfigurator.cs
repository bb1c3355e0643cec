/*
 * Turns a license usage configuration into an XML string. It reads the instance identifier through
 * the injected reader, takes the schema version from LicenseSchemaVersion, and maps each license,
 * trial license and active application entry to its XML counterpart. The private ConvertTo
 * overloads handle the entries, and the finished object is serialized with XmlSerializeController.
 * Dates become text in a fixed year-month-day form so the output does not depend on the machine's
 * culture.
 */
using System;
using System.Globalization;
using System.Linq;

using Ellavan.PELVEVO.Helper;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models;
using Ellavan.PELVEVO.LicenseUsageStatisticsSender.Models.Xml;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.XmlConfigurator
{
    internal sealed class XmlLicenseUsageConfigurator : IXmlLicenseUsageConfigurator
    {
        private readonly IInstanceIdentifierReader instanceIdentifierReader;

        public XmlLicenseUsageConfigurator(IInstanceIdentifierReader instanceIdentifierReader)
        {
            this.instanceIdentifierReader = instanceIdentifierReader;
        }

        public string ConvertTo(LicenseUsageConfiguration configuration)
        {
            // The instance identifier is read again on every call, not cached. Each
            // Select(ConvertTo) binds to the private overload matching its element type, and
            // ToArray materializes each sequence before serialization.
            XmlLicenseUsageConfiguration xmlConfiguration = new XmlLicenseUsageConfiguration
            {
                InstanceIdentifier = this.instanceIdentifierReader.Read(),
                Version = LicenseSchemaVersion.SchemaVersion.ToString(),
                CustomInstanceIdentifier = configuration.CustomInstanceIdentifier,
                ActiveApplications = configuration.ActiveApplications.Select(ConvertTo).ToArray(),
                LicensesUsageInformation = configuration.LicensesUsageInformation.Select(ConvertTo).ToArray(),
                TrialLicensesUsageInformation = configuration.TrialLicensesInformation.Select(ConvertTo).ToArray()
            };
            // The serialized text is returned unchanged.
            string xmlData = XmlSerializeController<XmlLicenseUsageConfiguration>.Save(xmlConfiguration);

            return xmlData;
        }

        private static XmlLicenseUsageInformation ConvertTo(LicenseUsageInformation originalLicenseInformation)
        {
            // All three dates use the "yyyy-MM-dd" pattern with the invariant culture: a
            // four-digit year, then a two-digit month and a two-digit day, whatever the current
            // thread culture. The audited system GUID is written through its default ToString
            // form.
            XmlLicenseUsageInformation xmlLicenseInformation = new XmlLicenseUsageInformation
            {
                AuditedSystemIdentifier = originalLicenseInformation.AuditedSystemGuid.ToString(),
                LicenseType = originalLicenseInformation.LicenseType,
                LicenseName = originalLicenseInformation.LicenseName,
                LicenseCount = originalLicenseInformation.LicenseCount,
                LicenseExpirationDate = originalLicenseInformation.LicenseExpirationDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                MaintenanceExpirationDate = originalLicenseInformation.MaintenanceExpirationDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                UsedLicenses = originalLicenseInformation.UsedLicenses,
                ServiceAccountCount = originalLicenseInformation.ServiceAccountCount,
                IssuedAt = originalLicenseInformation.IssuedAt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            };
            return xmlLicenseInformation;
        }

        /// <summary>
        /// Only the identifier of an application is carried into the XML.
        /// </summary>
        private static XmlAuditedSystemApplication ConvertTo(AuditedSystemApplication originalLicenseInformation) => new XmlAuditedSystemApplication
        {
            Identifier = originalLicenseInformation.Identifier
        };

        /// <summary>
        /// A trial entry carries a subset of the full license fields: the system identifier, the
        /// license name and the expiration date, formatted in the same way.
        /// </summary>
        private static XmlTrialLicenseInformation ConvertTo(TrialLicenseInformation originalLicenseInformation) => new XmlTrialLicenseInformation
        {
            AuditedSystemIdentifier = originalLicenseInformation.AuditedSystemGuid.ToString(),
            LicenseName = originalLicenseInformation.LicenseName,
            LicenseExpirationDate = originalLicenseInformation.LicenseExpirationDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
        };
    }
}

/*
 * Static whitelist that maps each audited system GUID to the single counter name whose usage is
 * counted for it. A counter qualifies only when its system's GUID is a key and the name matches
 * that entry ignoring case. A GUID absent from the map rejects every counter name.
 */
using System;
using System.Collections.Generic;


namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Reader
{
    public static class LicenseCounterWhiteListService
    {
        public static readonly IReadOnlyDictionary<Guid, string> LicenseCounterGuid = new Dictionary<Guid, string>
        {
            { new Guid("614f4289-8a75-4079-8640-beaaab4fdec6"), "Active Directory" },
            { new Guid("8e181140-4cb9-421f-999d-b53091ce4483"), "Exchange Auditor" },
            { new Guid("e6b576b3-4428-4646-b01a-48cc1a498ef7"), "Exchange Online Auditor" },
            { new Guid("eefd6b4c-6f1e-4300-8ee1-fdf4858a1c72"), "SharePoint Auditor" },
            { new Guid("7adc7de4-3503-4aba-8388-eea0b094fafc"), "SharePoint Online Auditor" },
        };


        public static bool IsWhiteListContainLicenseCounter(Guid auditedGuid, string licenceCounterName)
        {
            if (!LicenseCounterGuid.ContainsKey(auditedGuid))
            {
                return false;
            }

            // Ordinal ignore-case comparison, so names that differ only in casing match but
            // differently spaced or localized names do not.
            return string.Equals(LicenseCounterGuid[auditedGuid], licenceCounterName, StringComparison.OrdinalIgnoreCase);
        }
    }
}

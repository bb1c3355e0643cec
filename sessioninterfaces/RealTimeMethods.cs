// Part of the product's sessioninterfaces library, missing from the tree and written from its caller
// (027 ChangeReporterProvider.ProviderRulesFolderPath): where a provider's real-time alerting rules for
// a managed object are kept. As 027's filter editor has them, under the repository's folder (the product
// setting StoreDataPath, as ADCRLib's TaskInfoXMLManager reads it), in .<provider>_Alerting_Rules.
using System;
using System.IO;
using EllaVanLib;

namespace sessioninterfaces.RealTimeMethods
{
    public static class RTMethods
    {
        public static string GetRuleStorageFolder(eSessionProvider provider, string managedObjectName)
        {
            string store = Convert.ToString(DB_Utils.GetRegistryDBSetting(null, "Change Reporter", "StoreDataPath"));
            return Path.Combine(Path.Combine(store, "." + Shared_Methods.GetProviderProductCode(provider) + "_Alerting_Rules"), managedObjectName);
        }
    }
}

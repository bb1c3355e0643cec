// Part of Ellavan.AuditCore, written from its caller (024's RenameManagedPlanSubscription, which
// imports it with "using static"): the names of the configuration store's root nodes and its path
// separator, the same as AuditCoreHelpers' ConfigServerNames.
namespace Ellavan.AuditCore.Constants
{
    public static class ConfigurationServerConstants
    {
        public static class ConfigServerNames
        {
            public const char Splitter = '\\';

            public static class RootNames
            {
                public const string AuditedSystems = "AuditedSystems";
            }
        }
    }
}

using System;

namespace Ellavan.Common.AzureApiHelper
{
    [Flags]
    public enum AzureApplicationType
    {
        ExchangeOnline = 1,
        AzureAd = 2,
        ExchangeOnlineStateInTime = 3,
        ExchangeOnlinePowershell = 4,
        Teams = 5,

        /// <summary>
        /// 102's names. The Azure AD collector's own application (its audit log through MS Graph,
        /// and its sign-in log collector) and the MS Graph application it builds its Teams
        /// clients with: aliases, so the permissions and verifiers of those types apply. The
        /// command shell user that its summary run validates has no type above: a new value.
        /// </summary>
        Azure365 = AzureAd,
        GraphApi = AzureAd,
        LogonsGrapApiCollector = AzureAd,
        MsGraphApp = Teams,
        CommandShellUser = 6,

        /// <summary>
        /// 101's name for the application its Teams diff query (TeamsDiffWorkflowFactory) reads
        /// teams and their members with: an alias of Teams, whose permissions that needs.
        /// </summary>
        ActiveAuditing = Teams,
        // 111's name for the Exchange Online application (MaapiExchangeWorkflowManager): an alias.
        App = ExchangeOnline,
        // 113's names for the Exchange Online collector's application (its admin audit log,
        // reporting and database collection clients): aliases.
        Default = ExchangeOnline,
        NativeClient = ExchangeOnline,
        DatabaseCollection = ExchangeOnline,
    }
}

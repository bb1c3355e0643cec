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
    }
}

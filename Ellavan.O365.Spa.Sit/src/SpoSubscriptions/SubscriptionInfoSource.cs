/*
 * Bit flags for where subscription info came from; setting both gives 3.
 */
using System;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions
{
    [Flags]
    public enum SubscriptionInfoSource
    {
        None = 0,
        Mso = 1 << 0,
        MsGraph = 1 << 1
    }
}

/*
 * Static pass-throughs that forward container and item tracing setup to ExchangeOnlineTraceHelper
 * unchanged, with the suffix defaulting to null.
 */
using System;
using Ellavan.O365.ExchangeOnline;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditTraceHelper
    {
        public static void InitItemTracing(Guid containerGuid, Guid itemGuid, string suffix = null)
        {
            ExchangeOnlineTraceHelper.InitItemTracing(containerGuid, itemGuid, suffix);
        }

        public static void InitContainerTracing(Guid containerGuid, string suffix = null)
        {
            ExchangeOnlineTraceHelper.InitContainerTracing(containerGuid, suffix);
        }
    }
}
